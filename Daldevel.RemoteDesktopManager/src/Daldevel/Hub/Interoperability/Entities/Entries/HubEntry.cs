using System;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// An entry of a hub vault. EntryDefinitionKey names its kind (for instance "!Credentials" or
    /// "!WebLogin").
    /// </summary>
    public class HubEntry
    {
        public HubCredential Credential { get; set; } = new HubCredential();

        public string Description { get; set; }

        public string Documentation { get; set; }

        public string EntryDefinitionKey { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public string[] Tags { get; set; }

        public Guid VaultID { get; set; }
    }
}
