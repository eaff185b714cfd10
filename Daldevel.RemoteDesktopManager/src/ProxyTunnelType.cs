namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a proxy tunnel listens: AlwaysLocal always opens a local port (LocalHost:LocalPort)
    /// that forwards through the proxy, even when the entry behind it could reach the proxy
    /// itself.
    /// </summary>
    public enum ProxyTunnelType
    {
        Default,

        AlwaysLocal,
    }
}
