using System;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the program knows of a data source's offline copy: the cache it holds (its ID and
    /// version), the database version it was made from, who may open it, and until when it
    /// may be used.
    /// </summary>
    public class BaseOfflineEngine
    {
        public BaseOfflineEngine(Guid dataSourceID)
        {
            this.DataSourceID = dataSourceID;
        }

        /// <summary>
        /// The ID of the cached entries; empty while nothing is cached.
        /// </summary>
        public Guid CacheID { get; set; }

        public int DatabaseVersion { get; set; }

        public Guid DataSourceID { get; }

        /// <summary>
        /// The data source's settings as they were when the copy was made.
        /// </summary>
        public DataSourceSettings DataSourceSettings { get; set; }

        /// <summary>
        /// When the offline copy stops being usable; never when not set.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        public bool IsExpired => this.ExpirationDate.HasValue && this.ExpirationDate.Value < DateTime.UtcNow;

        public SecurityInfo SecurityInfoObject { get; set; }

        /// <summary>
        /// The user the offline copy was made for; null when it has no security info.
        /// </summary>
        public string OfflineUserName => this.SecurityInfoObject?.OfflineUser;

        public byte[] Version { get; set; } = DataSources.BaseConnectionDataSource.MinVersion;

        /// <summary>
        /// Forgets the cached entries.
        /// </summary>
        public void Clear()
        {
            this.CacheID = Guid.Empty;
            this.Version = DataSources.BaseConnectionDataSource.MinVersion;
        }
    }
}
