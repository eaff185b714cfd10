/*
 * Connects and disconnects macOS network services by starting an external process, in one of two
 * ways. With the NetworkConfigure method it runs scutil with --nc start/stop. With any other
 * method it runs osascript with a System Events script, which can also type the credentials as
 * keystrokes. Both open paths go through ExecuteOpen and then ProcessResult, which turn the
 * process outcome into a VpnResult. Both close paths go through ExecuteClose. Every value placed
 * in the command line is first passed through one of the two escape helpers.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNAppleOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.AppleVPN;

        /// <summary>
        /// Only NetworkConfigure selects scutil; every other AppleVPNMethod value falls through to
        /// AppleScript, and Open makes the same choice.
        /// </summary>
        public override bool Close(string vpnName, Connection vpn)
        {
            if (vpn.VPN.AppleVPNMethod == AppleVPNMethod.NetworkConfigure)
            {
                return this.TerminalClose(vpnName, vpn);
            }
            else
            {
                return this.AppleScriptClose(vpnName, vpn);
            }
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            if (vpn.VPN.AppleVPNMethod == AppleVPNMethod.NetworkConfigure)
            {
                return this.TerminalOpen(vpn);
            }
            else
            {
                return this.AppleScriptOpen(vpn);
            }
        }

        /// <summary>
        /// Escapes a value for a double-quoted AppleScript string that sits inside a single-quoted
        /// -e argument. Backslashes are doubled first, so the backslashes added for quotes are not
        /// doubled again. Each single quote becomes '\'' so the shell argument closes, takes an
        /// escaped quote and reopens; for example O'Neil becomes O'\''Neil. Null and empty values
        /// are returned as they are.
        /// </summary>
        private static string EscapeAppleScriptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "'\\''");
        }

        /// <summary>
        /// Escapes backslashes and then double quotes for a double-quoted scutil argument, so a"b
        /// becomes a\"b. Null and empty values are returned as they are.
        /// </summary>
        private static string EscapeQuotedArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Uses the vpnName passed in, whereas AppleScriptOpen reads AppleVPNName from the
        /// settings. The script disconnects the service only if a service with that name exists.
        /// </summary>
        private bool AppleScriptClose(string vpnName, Connection vpn)
        {
            VPNConnection vpnConnection = vpn.VPN;

            StringBuilder scriptBuilder = new StringBuilder();
            scriptBuilder.Append("-e 'tell application \"System Events\"' ");
            scriptBuilder.Append("-e 'tell current location of network preferences' ");
            scriptBuilder.Append($"-e 'set VPN to service \"{EscapeAppleScriptString(vpnName)}\"' ");
            scriptBuilder.Append("-e 'if exists VPN then disconnect VPN' ");
            scriptBuilder.Append("-e 'end tell' ");
            scriptBuilder.Append("-e 'end tell' ");

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "osascript";
            processStartInfo.Arguments = scriptBuilder.ToString();
            processStartInfo.UseShellExecute = true;

            return this.ExecuteClose(processStartInfo, vpnConnection.IgnoreErrorCode);
        }

        private VpnResult AppleScriptOpen(Connection vpn)
        {
            VPNConnection vpnConnection = vpn.VPN;

            string vpnName = vpnConnection.AppleVPNName;
            // AutofillDelay is in milliseconds and AppleScript's delay takes seconds, so 1500
            // becomes 1.5. Formatting with the invariant culture keeps the dot, so a comma locale
            // cannot write 1,5 into the script.
            double delay = vpnConnection.AutofillDelay / 1000d;
            string user = vpnConnection.UserName;
            string password = vpnConnection.Password;

            StringBuilder scriptBuilder = new StringBuilder();
            scriptBuilder.Append("-e 'tell application \"System Events\"' ");
            scriptBuilder.Append("-e 'tell current location of network preferences' ");
            scriptBuilder.Append($"-e 'set VPN to service \"{EscapeAppleScriptString(vpnName)}\"' ");
            scriptBuilder.Append("-e 'if exists VPN then connect VPN' ");
            scriptBuilder.Append("-e 'end tell' ");
            scriptBuilder.Append("-e 'end tell' ");

            // The block runs when either a username or a password is set. After the delay it types
            // the username and a tab, if there is a username, then the password and the key code
            // 36 keystroke.
            if (vpnConnection.SendCredentialsThroughKeystrokes)
            {
                bool hasUsername = !String.IsNullOrEmpty(user);
                bool hasCredentials = !String.IsNullOrEmpty(password) || hasUsername;

                if (hasUsername || hasCredentials)
                {
                    scriptBuilder.Append($"-e 'delay {delay.ToString(CultureInfo.InvariantCulture)}' ");
                    scriptBuilder.Append("-e 'tell application \"System Events\"' ");

                    if (hasUsername)
                    {
                        scriptBuilder.Append($"-e 'keystroke \"{EscapeAppleScriptString(user)}\"' ");
                        scriptBuilder.Append("-e 'keystroke tab' ");
                    }

                    // This keystroke is appended whenever the block runs, so with only a username
                    // set, an empty string is typed.
                    scriptBuilder.Append($"-e 'keystroke \"{EscapeAppleScriptString(password)}\"' ");
                    scriptBuilder.Append("-e 'keystroke (key code 36)' ");
                    scriptBuilder.Append("-e 'end tell' ");
                }
            }

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "osascript";
            processStartInfo.Arguments = scriptBuilder.ToString();
            processStartInfo.UseShellExecute = true;
            return this.ExecuteOpen(processStartInfo, vpnConnection.ShowConsoleError, vpn, vpnConnection, vpnName);
        }

        /// <summary>
        /// Runs the close command inside the wait dialog after a 200 ms pause, and waits up to 10
        /// seconds for it to exit. With ignoreErrorCode set, success does not depend on the exit
        /// code; otherwise only exit code 0 counts. Any exception is logged, the user sees a
        /// disconnect error, and the method returns false.
        /// </summary>
        private bool ExecuteClose(ProcessStartInfo processStartInfo, bool ignoreErrorCode)
        {
            bool isCorrectlyClosed;
            try
            {
                if (OptionService.IsDebugLevel(DebugLevel.Debug))
                {
                    LogManager.LogInfo($"Closing VPN with command line: {processStartInfo.FileName} {processStartInfo.Arguments}");
                }

                isCorrectlyClosed = false;
                // The flag is set inside the action, so the value returned is whatever the action
                // assigned; it stays false if the action never reaches the assignment.
                UIService.ShowWaitProgress(MsgResources.ClosingVPNConnection, () =>
                {
                    UIService.Sleep(200);
                    Process process = Process.Start(processStartInfo);
                    process.WaitForExit(10000);

                    if (ignoreErrorCode)
                    {
                        isCorrectlyClosed = true;
                    }
                    else
                    {
                        isCorrectlyClosed = process.ExitCode == 0;
                    }
                });

                return isCorrectlyClosed;
            }
            catch (Exception ex)
            {
                LogManager.LogInfo(ex.ToString());
                UIService.ShowErrorMessage(MsgResources.UnableToDisconnectVPN);
                return false;
            }
        }

        /// <summary>
        /// Starts the open command through StartProcessHelper inside the wait dialog, waiting up to
        /// 30 seconds. Output is redirected only when console errors are to be shown. On success
        /// the helper goes to ProcessResult. On an exception the error is logged and shown, and the
        /// method returns a VpnResult marked as not opened.
        /// </summary>
        private VpnResult ExecuteOpen(ProcessStartInfo processStartInfo, bool showConsoleOutput, Connection connection, VPNConnection vpnConnection, string vpnName)
        {
            StartProcessHelper startProcess;
            try
            {
                startProcess = new StartProcessHelper(processStartInfo);
                UIService.ShowWaitProgress(MsgResources.OpeningVPNConnection, () =>
                {
                    UIService.Sleep(200);

                    if (OptionService.IsDebugLevel(DebugLevel.Debug))
                    {
                        LogManager.LogInfo($"Opening VPN with command line: {processStartInfo.FileName}");
                    }

                    startProcess.WaitForExit = 30000;
                    startProcess.RedirectOutput = showConsoleOutput;
                    startProcess.Start();
                });

                return this.ProcessResult(connection, vpnConnection, startProcess, vpnName);
            }
            catch (Exception ex)
            {
                LogManager.LogInfo(ex.ToString());
                // The arguments may hold the username, password or secret, so the message includes
                // them only at Debug level; otherwise it names only the executable.
                if (OptionService.IsDebugLevel(DebugLevel.Debug))
                {
                    UIService.ShowErrorMessage(String.Format(MsgResources.UnableToConnectToTheVPNWithYX, processStartInfo.FileName, processStartInfo.Arguments));
                }
                else
                {
                    UIService.ShowErrorMessage(String.Format(MsgResources.UnableToConnectVPNWithParameter, processStartInfo.FileName));
                }
            }

            return new VpnResult(connection, connection, vpnName, false, null, this.Application, this.ApplicationSubType);
        }

        /// <summary>
        /// Reports the VPN as opened unless a nonzero exit code is read. The exit code is read only
        /// when IgnoreErrorCode is off and the process exists and has exited; otherwise it stays 0.
        /// For example, exit code 1 with helper message "failed" shows "failed", a blank line and
        /// the code label with ":1", and the result is marked as not opened.
        /// </summary>
        private VpnResult ProcessResult(Connection connection, VPNConnection vpn, StartProcessHelper startProcess, string vpnName)
        {
            int exitCode = 0;

            if (!vpn.IgnoreErrorCode && startProcess.Process != null && BusinessHelper.HasExited(startProcess.Process))
            {
                exitCode = startProcess.Process.ExitCode;
            }

            if (exitCode != 0 && !String.IsNullOrEmpty(startProcess.Message))
            {
                UIService.ShowErrorMessage(startProcess.Message + "\r\n\r\n" + UIResources.lblCode + ":" + exitCode.ToString());
            }

            return new VpnResult(connection, connection, vpnName, exitCode == 0, null, this.Application, this.ApplicationSubType);
        }

        private bool TerminalClose(string vpnName, Connection vpn)
        {
            VPNConnection vpnConnection = vpn.VPN;

            string arguments = "--nc stop \"" + EscapeQuotedArgument(vpnName) + "\"";

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "scutil";
            processStartInfo.Arguments = arguments;
            processStartInfo.UseShellExecute = true;

            return this.ExecuteClose(processStartInfo, vpnConnection.IgnoreErrorCode);
        }

        /// <summary>
        /// Adds each of --user, --password and --secret only when its value is non-empty. For
        /// example, name Office and user bob with no password give --nc start "Office" --user
        /// "bob".
        /// </summary>
        private VpnResult TerminalOpen(Connection vpn)
        {
            VPNConnection vpnConnection = vpn.VPN;

            string vpnName = vpnConnection.AppleVPNName;

            string user = vpnConnection.UserName;
            string password = vpnConnection.Password;
            string secret = vpnConnection.Secret;

            string arguments = "--nc start \"" + EscapeQuotedArgument(vpnName) + "\"";

            if (!string.IsNullOrEmpty(user))
            {
                arguments += " --user \"" + EscapeQuotedArgument(user) + "\"";
            }

            if (!string.IsNullOrEmpty(password))
            {
                arguments += " --password \"" + EscapeQuotedArgument(password) + "\"";
            }

            if (!string.IsNullOrEmpty(secret))
            {
                arguments += " --secret \"" + EscapeQuotedArgument(secret) + "\"";
            }

            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = "scutil";
            processStartInfo.Arguments = arguments;
            processStartInfo.UseShellExecute = true;

            return this.ExecuteOpen(processStartInfo, vpnConnection.ShowConsoleError, vpn, vpnConnection, vpnName);
        }
    }
}
