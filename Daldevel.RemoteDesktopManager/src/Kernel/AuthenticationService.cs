using System;
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Checks an account of the computer, for the lock that is undone with the user's own system
    /// password (LockManager.ValidateIntegratedSecurity).
    /// </summary>
    public static class AuthenticationService
    {
        private static readonly string[] checkerPaths = { "/usr/sbin/unix_chkpwd", "/sbin/unix_chkpwd" };

        /// <summary>
        /// Whether the password is that of the system account username. The check goes through
        /// the system's password helper (unix_chkpwd of PAM), which checks the account of the user
        /// running the program only: another account, an empty user name or a missing helper gives
        /// false. A domain prefix (DOMAIN\user) is ignored.
        /// </summary>
        public static bool AuthenticateUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || password == null)
            {
                return false;
            }

            var slash = username.LastIndexOf('\\');
            if (slash >= 0)
            {
                username = username.Substring(slash + 1);
            }

            if (!string.Equals(username, Environment.UserName, StringComparison.Ordinal))
            {
                return false;
            }

            var checker = Array.Find(checkerPaths, File.Exists);
            if (checker == null)
            {
                return false;
            }

            try
            {
                var startInfo = new ProcessStartInfo(checker, username + " nullok")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(startInfo))
                {
                    // The helper reads the password up to a NUL byte from its standard input.
                    process.StandardInput.Write(password + "\0");
                    process.StandardInput.Close();
                    if (!process.WaitForExit(10000))
                    {
                        process.Kill();
                        return false;
                    }

                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }
    }
}
