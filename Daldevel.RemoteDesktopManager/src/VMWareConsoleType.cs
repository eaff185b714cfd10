namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of VMware server a VMware console entry connects to.
    /// </summary>
    public enum VMWareConsoleType
    {
        Vcenter
    }
}
