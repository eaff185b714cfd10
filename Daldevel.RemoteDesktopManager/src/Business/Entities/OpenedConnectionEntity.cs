using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A session of a vault entry that someone has open, as the online service knows it.
    /// </summary>
    public class OpenedConnectionEntity
    {
        public Guid ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string MachineName { get; set; }

        public DateTime StartDateTime { get; set; }

        public string UserName { get; set; }
    }
}
