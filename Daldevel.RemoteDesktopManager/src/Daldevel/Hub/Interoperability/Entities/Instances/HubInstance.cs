using System;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Handler;

namespace Daldevel.Hub.Interoperability.Entities.Instances
{
    /// <summary>
    /// A hub opened with its master key by a signed-in account.
    /// </summary>
    public class HubInstance
    {
        private readonly HubHttpHandler handler;

        public HubInstance(HubHttpHandler handler, string name)
        {
            this.handler = handler;
            this.Name = name;
        }

        public string Name { get; }

        public string Url => this.handler.Url;

        /// <summary>
        /// Adds the entry to its vault (VaultID).
        /// </summary>
        public HubResult<HubEntry> AddEntry(HubEntry entry)
        {
            return this.handler.Send<HubEntry>("POST", $"vaults/{entry.VaultID}/entries", entry);
        }

        public HubResult<HubEntry[]> GetEntries(Guid vaultID)
        {
            return this.handler.Send<HubEntry[]>("GET", $"vaults/{vaultID}/entries");
        }

        public HubResult<HubEntry> GetEntry(Guid vaultID, Guid entryID)
        {
            return this.handler.Send<HubEntry>("GET", $"vaults/{vaultID}/entries/{entryID}");
        }

        public HubResult<HubVault> GetVault(Guid vaultID)
        {
            return this.handler.Send<HubVault>("GET", $"vaults/{vaultID}");
        }

        public HubResult<HubVault[]> GetVaults()
        {
            return this.handler.Send<HubVault[]>("GET", "vaults");
        }
    }
}
