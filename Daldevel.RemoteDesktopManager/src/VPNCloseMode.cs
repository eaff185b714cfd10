namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What happens to an entry's VPN when its session closes: it is closed with it (Close, the
    /// default) or left open for later sessions (LeaveOpen).
    /// </summary>
    public enum VPNCloseMode
    {
        Close,
        LeaveOpen
    }
}
