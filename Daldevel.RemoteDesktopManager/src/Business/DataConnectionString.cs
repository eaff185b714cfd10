using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A database connection string with the kind of database and the provider it is meant for,
    /// handed between the entry sections and the type descriptors (GetConnectionString /
    /// SetConnectionString).
    /// </summary>
    [Serializable]
    public class DataConnectionString
    {
        public DataConnectionString()
        {
        }

        public DataConnectionString(string connectionString, ConnectionStringDataSourceType dataSourceType, ConnectionStringDataProviderType dataProviderType)
        {
            this.ConnectionString = connectionString;
            this.DataSourceType = dataSourceType;
            this.DataProviderType = dataProviderType;
        }

        public string ConnectionString { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public DataConnectionString Clone()
        {
            return (DataConnectionString)this.MemberwiseClone();
        }
    }
}
