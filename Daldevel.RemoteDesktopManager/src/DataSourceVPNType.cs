namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which entries open the data source's VPN before they connect.
    /// </summary>
    public enum DataSourceVPNType
    {
        All,
    }
}
