namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where remote commands (tools run on a host) are executed from.
    /// </summary>
    public enum RemoteCommandMode
    {
        NotDefined = -1,

        Local = 0,

        DataSource = 1,

        CustomProxyServer = 2,

        ExistingProxyServerConnection = 3,
    }
}
