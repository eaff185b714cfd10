namespace Daldevel.Protocols
{
    /// <summary>
    /// What a transfer client reaches its server through.
    /// </summary>
    public enum ProxyType
    {
        None,

        Http,

        Socks4,

        Socks4a,

        Socks5,

        /// <summary>
        /// An SSH tunnel to the proxy host.
        /// </summary>
        Ssh,
    }
}
