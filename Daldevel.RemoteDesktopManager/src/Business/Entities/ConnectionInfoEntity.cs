using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// An entry as the online service keeps it: its ID, name, folder and type for listing, and
    /// the whole entry as XML (Data).
    /// </summary>
    public class ConnectionInfoEntity
    {
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The entry serialized as XML.
        /// </summary>
        public string Data { get; set; }

        public string GroupName { get; set; }

        public Guid ID { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string Name { get; set; }
    }
}
