/*
 * Opens an existing session the same way as its base class, but reports the
 * ExistingProxyTunnelSession application.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingProxyTunnelSessionOpener : VPNExistingSessionOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingProxyTunnelSession;
    }
}
