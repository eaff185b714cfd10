using System;

namespace Daldevel.Hub.Interoperability.Entities
{
    /// <summary>
    /// A vault of a hub.
    /// </summary>
    public class HubVault
    {
        public string Description { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }
    }
}
