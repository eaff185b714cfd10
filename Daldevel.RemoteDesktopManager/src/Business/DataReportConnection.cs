using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section shared by database and data report entries: the database server, the
    /// credentials and the connection string.
    /// </summary>
    [Serializable]
    public class DataReportConnection
    {
        public string ConnectionString { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public DataReportConnection Clone()
        {
            return (DataReportConnection)this.MemberwiseClone();
        }

        /// <summary>
        /// Takes the connection string, data source and provider; null clears them.
        /// </summary>
        public void SetConnectionString(DataConnectionString connectionString)
        {
            this.ConnectionString = connectionString?.ConnectionString;
            this.DataSourceType = connectionString?.DataSourceType ?? ConnectionStringDataSourceType.None;
            this.DataProviderType = connectionString?.DataProviderType ?? default(ConnectionStringDataProviderType);
        }

        public DataConnectionString ToDataConnectionString()
        {
            return new DataConnectionString(this.ConnectionString, this.DataSourceType, this.DataProviderType);
        }
    }
}
