namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of proxy an FTP server is reached through.
    /// </summary>
    public enum FtpProxyType
    {
        None,

        Http,

        Socks4,

        Socks4a,

        Socks5,
    }
}
