using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Manager
{
    /// <summary>
    /// Brings entries into hubs.
    /// </summary>
    public static class Importer
    {
        /// <summary>
        /// Adds the entry to its vault (VaultID) of the hub.
        /// </summary>
        public static HubResult<HubEntry> AddEntry(HubInstance instance, HubEntry entry)
        {
            return instance.AddEntry(entry);
        }
    }
}
