/*
 * Base contract for the VPN openers: each names its application and subtype and implements Open
 * and Close.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public abstract class VPNOpener
    {
        public abstract VPNApplication Application { get;}
        public virtual string ApplicationSubType { get { return string.Empty; } }
        public abstract bool Close(string vpnName, Connection vpn);
        public abstract VpnResult Open(Connection vpn, OpenConnectionParameter parameter = null);
    }
}
