namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The database engine behind a database data source.
    /// </summary>
    public enum ServerType
    {
        Unknown,

        SqlLite,

        MySQL,

        SQLServer,
    }
}
