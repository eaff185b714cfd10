namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of database a stored connection string points to.
    /// </summary>
    public enum ConnectionStringDataSourceType
    {
        None,
        Access,
        MySql,
        ODBC,
        Oracle,
        SQLite
    }
}
