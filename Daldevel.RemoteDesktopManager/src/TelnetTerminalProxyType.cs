namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The protocol of the proxy a terminal session goes through.
    /// </summary>
    public enum TelnetTerminalProxyType
    {
        Http,

        Socks4,

        Socks5,
    }
}
