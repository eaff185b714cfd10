/*
 * Opens and closes VPNs through a plug-in that implements IVPNAddOn. Each call hands the add-on
 * the connection's stored add-on properties. The add-on's own result is wrapped in a VpnResult
 * tagged with the AddOn application. The add-on's ID, as text, is the subtype.
 */
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNAddOnOpener : VPNOpener
    {
        public VPNAddOnOpener(IVPNAddOn vpnAddOn)
        {
            this.AddOn = vpnAddOn;
        }

        public IVPNAddOn AddOn { get; private set; }

        public override VPNApplication Application
        {
            get
            {
                return Daldevel.RemoteDesktopManager.VPNApplication.AddOn;
            }
        }

        public override string ApplicationSubType
        {
            get
            {
                return this.AddOn.AddOnID.ToString();
            }
        }

        public override bool Close(string vpnName, Connection vpn)
        {
            return this.AddOn.Close(vpnName, vpn.VPN.AddOn.Properties);
        }

        public override VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null)
        {
            // If the add-on returns null, Open returns null; there is no VpnResult marked as not
            // opened. The subtype placed in the result is read from the connection's VPN settings,
            // not from ApplicationSubType.
            var result = this.AddOn.Open(vpn.VPN.AddOn.Properties);

            if (result == null)
            {
                return null;
            }

            return new VpnResult(vpn, vpn, result.VPNName, result.IsOpened, result.Process, VPNApplication.AddOn, vpn.VPN.ApplicationSubType);
        }
    }
}
