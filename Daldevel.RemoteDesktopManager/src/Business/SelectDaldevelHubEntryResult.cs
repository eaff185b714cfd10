using Daldevel.Hub.Interoperability.Entities.Entries;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry of a hub vault the user picked, or a cancel.
    /// </summary>
    public class SelectDaldevelHubEntryResult
    {
        public SelectDaldevelHubEntryResult(bool canceled, HubEntry selectedEntry)
        {
            this.Canceled = canceled;
            this.SelectedEntry = selectedEntry;
        }

        public bool Canceled { get; }

        public HubEntry SelectedEntry { get; }
    }
}
