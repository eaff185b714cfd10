namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a terminal session reaches its host through a proxy (Terminal.ProxyHost).
    /// </summary>
    public enum ProxyMode
    {
        None,

        Proxy,
    }
}
