using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The server-side backup of a data source's database, as the server schedules it.
    /// </summary>
    public class BackupJobEntity
    {
        public string Destination { get; set; }

        public bool Enabled { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }
    }
}
