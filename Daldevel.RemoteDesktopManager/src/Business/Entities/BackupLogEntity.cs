using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// One run of a server-side backup.
    /// </summary>
    public class BackupLogEntity
    {
        public DateTime Date { get; set; }

        public string Message { get; set; }

        public bool Success { get; set; }
    }
}
