namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Kind of a group or folder entry. No code names a value yet.
    /// </summary>
    public enum GroupConnectionType
    {
    }
}
