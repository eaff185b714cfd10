namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an offline data source checks that its server is back.
    /// </summary>
    public enum PingOnlineMethod
    {
        NotSet = -1,

        None = 0,

        ICMPThenTCPPort = 1,
    }
}
