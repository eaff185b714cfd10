/*
 * Opens a VPN by cloning the connection as a ProxyTunnel in VPN mode, then opening that clone
 * through ConnectionService. Close does not act on the tunnel.
 */
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNProxyTunnelOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.ProxyTunnel;

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            var vpnConnection = vpn.VPN;
            // The clone takes the ProxyTunnel type and an empty subtype, so it opens as a plain
            // tunnel instead of as the original session type.
            var tunnel = vpn.Clone(true, false);

            tunnel.ConnectionType = ConnectionType.ProxyTunnel;
            tunnel.ConnectionSubType = string.Empty;
            tunnel.VPN.Mode = VPNMode.VPN;

            // A VPN credential entry replaces the clone's main credential settings; without one,
            // the clone keeps the credentials it was cloned with.
            if (!string.IsNullOrEmpty(vpnConnection.VPNCredentialConnectionID))
            {
                tunnel.CredentialConnectionID = vpnConnection.VPNCredentialConnectionID;
                tunnel.CredentialConnectionGroup = vpnConnection.CredentialConnectionGroup;
                tunnel.CredentialDynamicDescription = vpnConnection.CredentialDynamicDescription;
                tunnel.CredentialDynamicValue = vpnConnection.CredentialDynamicValue;
                tunnel.CredentialPrivateVaultSearchString = vpnConnection.PrivateVaultSearchString;
            }

            ConnectionOverrideService.ApplyOverride(tunnel, OverrideMode.ExistingSession);

            var connectionResult = ConnectionService.OpenConnection(tunnel, OpenConnectionMode.None);
            // A null result from OpenConnection is passed on as null. On success, the result is
            // named after the tunnel and has no process.
            if (connectionResult == null)
            {
                return null;
            }
            
            return new VpnResult(tunnel, vpn, tunnel.Name, true, null, this.Application, this.ApplicationSubType);
        }


        /// <summary>
        /// Always returns false without acting.
        /// </summary>
        public override bool Close(string vpnName, Connection vpn)
        {
            return false;
        }
    }
}
