/*
 * Treats the gateway as already reachable. Open always reports success under the connection's name
 * without starting anything, and Close always returns true.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingGatewayOpener : VPNOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingGateway;

        public override bool Close(string vpnName, Connection vpn)
        {
            return true;
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            return new VpnResult(vpn, vpn, vpn.Name, true, null, this.Application, this.ApplicationSubType);
        }
    }
}
