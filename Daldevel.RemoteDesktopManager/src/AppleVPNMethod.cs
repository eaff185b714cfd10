namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the system's own VPN client is driven: by an AppleScript to System Events, or by the
    /// network configuration tool (scutil --nc).
    /// </summary>
    public enum AppleVPNMethod
    {
        AppleScript,

        NetworkConfigure,
    }
}
