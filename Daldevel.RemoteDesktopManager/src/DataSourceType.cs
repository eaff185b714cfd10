namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of store a data source is; its name also prefixes the data source's image names
    /// ("DataSource" + type).
    /// </summary>
    public enum DataSourceType
    {
        Xml,

        Sqlite,

        MySQL,

        SQLServer,

        PrivateVault,

        FTP,

        SFTP,

        DaldevelOnline,

        /// <summary>
        /// A vault of the online service (RDMOConnectionDataSource).
        /// </summary>
        Online,
    }
}
