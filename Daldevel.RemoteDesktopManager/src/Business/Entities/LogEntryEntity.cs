using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A line of the activity log of a vault of the online service.
    /// </summary>
    public class LogEntryEntity
    {
        public Guid ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public DateTime? EndDateTime { get; set; }

        public Guid ID { get; set; }

        public string Message { get; set; }

        public string MachineName { get; set; }

        public DateTime StartDateTime { get; set; }

        public string UserName { get; set; }
    }
}
