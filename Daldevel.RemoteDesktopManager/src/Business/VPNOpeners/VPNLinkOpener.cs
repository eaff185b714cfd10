/*
 * Delegates a VPN to another saved connection whose ID is stored in VPNLinkMacID, and opens and
 * closes it through VPNService.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNLinkOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.VPNLink;

        public override bool Close(string vpnName, Connection connection)
        {
            var vpn = connection.VPN;
            // Only an exact empty string skips the lookup; a linked connection that is not found
            // makes Close return false.
            if (vpn.VPNLinkMacID != string.Empty)
            {
                var vpnConnection = ConnectionService.FindConnection(vpn.VPNLinkMacID);
                if (vpnConnection != null)
                {
                    return VPNService.CloseVPN(vpnConnection, false);
                }
            }

            return false;
        }

        public override VpnResult Open(Connection connection, OpenConnectionParameter parameter = null)
        {
            var vpn = connection.VPN;
            if (vpn.VPNLinkMacID != string.Empty)
            {
                var vpnConnection = ConnectionService.FindConnection(vpn.VPNLinkMacID);
                // The link is opened only if it is found and not already open. Otherwise Open
                // falls through to a not-opened result carrying the current process and this
                // connection's own VPN application and subtype.
                if (vpnConnection != null && !OpenedConnectionService.IsOpened(vpnConnection))
                {
                    var result = VPNService.OpenVPN(vpnConnection, parameter);
                    return result;
                }
            }

            return new VpnResult(connection, connection, connection.Name, false, Process.GetCurrentProcess(), connection.VPN.Application, connection.VPN.ApplicationSubType);
        }
    }
}
