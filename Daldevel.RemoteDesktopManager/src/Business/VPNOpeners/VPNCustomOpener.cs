/*
 * Opens and closes a VPN by running a user-configured executable, after expanding variables in its
 * path. If the file is not found, a warning is shown; Open then returns null and Close returns
 * false. Open passes OpenArguments and Close passes CloseArguments. Neither call waits for the
 * process or checks how it ends.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNCustomOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.CustomVPN;

        public override bool Close(string vpnName, Connection vpn)
        {
            VPNConnection vpnConnection = vpn.VPN;
            string file = VariableManager.ExpandVariables(vpnConnection.ExecutableFileName);

            if (!File.Exists(file))
            {
                UIService.ShowWarningMessage(MsgResources.UnableToFindExecutable);
                return false;
            }

            // Returns true as soon as the process is started.
            Process.Start(file, vpnConnection.CloseArguments);
            return true;
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            return this.DoOpen(vpn);
        }

        private VpnResult DoOpen(Connection vpn)
        {
            VPNConnection vpnConnection = vpn.VPN;
            string file = VariableManager.ExpandVariables(vpnConnection.ExecutableFileName);

            if (!File.Exists(file))
            {
                UIService.ShowWarningMessage(MsgResources.UnableToFindExecutable);
                return null;
            }

            Process.Start(file, vpnConnection.OpenArguments);
            // WaitInterval is in seconds and is converted to milliseconds for the wait dialog, so
            // 5 becomes 5000. A value of zero or less skips the wait.
            if (vpnConnection.WaitInterval > 0)
            {
                VPNService.ShowWaitVPN(vpnConnection.WaitInterval * 1000);
            }

            // Marked as opened without a process, whatever the started program does.
            return new VpnResult(vpn, vpn, vpnConnection.Name, true, null, this.Application, this.ApplicationSubType);
        }
    }
}
