namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a VPN is opened: none, the one configured (Enabled), or the entry is the VPN of
    /// another (VPN).
    /// </summary>
    public enum VPNMode
    {
        None,

        Enabled,

        VPN,
    }
}
