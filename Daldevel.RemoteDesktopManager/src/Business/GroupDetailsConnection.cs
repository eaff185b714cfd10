using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The folder section of an entry: the computer a folder stands for (host, IP, domain), its
    /// database connection string, and whether entries may be added in it.
    /// </summary>
    [Serializable]
    public class GroupDetailsConnection
    {
        public bool AllowAddEntryInGroup { get; set; } = true;

        public string ConnectionString { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        public string IP { get; set; }

        public GroupDetailsConnection Clone()
        {
            return (GroupDetailsConnection)this.MemberwiseClone();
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
