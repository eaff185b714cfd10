namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The direction of an SSH port forward: Local listens on this computer and forwards to a
    /// destination reached from the server, Remote listens on the server and forwards to a
    /// destination reached from this computer, Dynamic is a SOCKS proxy with no fixed destination.
    /// </summary>
    public enum PortForwardMode
    {
        Local,
        Remote,
        Dynamic
    }
}
