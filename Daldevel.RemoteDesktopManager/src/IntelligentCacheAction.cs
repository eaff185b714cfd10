namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an entry read from an incremental load does to the cached entries.
    /// </summary>
    public enum IntelligentCacheAction
    {
        None,

        Delete,
    }
}
