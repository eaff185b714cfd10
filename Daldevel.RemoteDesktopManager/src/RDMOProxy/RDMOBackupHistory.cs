using System;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A backup of a data source kept on the online service.
    /// </summary>
    public class RDMOBackupHistory
    {
        public DateTime CreationDate { get; set; }

        public string DataSourceName { get; set; }

        public int ID { get; set; }

        public string Note { get; set; }

        public long Size { get; set; }

        public bool Star { get; set; }
    }
}
