using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Apple Remote Desktop entries: kept, and edited on the VNC page, as VNC entries are; the
    /// client's ARD control opens them as Apple Remote Desktop sessions.
    /// </summary>
    public class AppleRemoteDesktopConnectionTypeDescriptor : VNCConnectionTypeDescriptor
    {
        public AppleRemoteDesktopConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_AppleRemoteDesktop, ConnectionType.AppleRemoteDesktop)
        {
        }

        public override string[] Keywords => new[] { "ARD", "Apple", "VNC" };
    }
}
