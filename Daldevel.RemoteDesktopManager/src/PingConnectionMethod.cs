namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an entry's host is pinged (Option.PingConnectionMethod); Default is the only method the
    /// program has.
    /// </summary>
    public enum PingConnectionMethod
    {
        Default
    }
}
