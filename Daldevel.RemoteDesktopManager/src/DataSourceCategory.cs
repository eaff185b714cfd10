namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Who a data source is meant for; the add window groups the kinds by it.
    /// </summary>
    public enum DataSourceCategory
    {
        Individual,

        Team,

        Server,

        Public,
    }
}
