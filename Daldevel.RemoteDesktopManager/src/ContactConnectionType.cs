namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Kind of a contact entry. No code names a value yet.
    /// </summary>
    public enum ContactConnectionType
    {
    }
}
