/*
 * Shows the entries of one hub vault in a tree so the user can pick one, offering only web login
 * and credential entries. The constructor connects the builder's widgets, sets a filter on the
 * filter model over the entry store, and clicks the refresh button to start the first load.
 * OnRefreshEntries fetches and narrows the entries, and BuildTree writes them under a single root
 * row named after the vault. Typing in the search box only re-runs the filter, so the store is
 * rebuilt on refresh alone. SelectedEntry reads the entry object from the chosen row, and the OK
 * button is enabled only while an entry row is selected.
 */
using System;
using System.Drawing;
using System.Linq;
using Client.Helpers;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Image = Daldevel.Drawing.Image;

namespace Client.Windows.Select
{
    public class SelectDaldevelHubEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Store columns are name, icon and entry object; NAME_COL_INDEX drives filtering and
        /// OBJECT_COL_INDEX is read by SelectedEntry, so both must match the AppendValues order in
        /// BuildTree.
        /// </summary>
        private const int NAME_COL_INDEX = 0;
        private const int OBJECT_COL_INDEX = 2;

        [Builder.ObjectAttribute] private readonly Button butOk;

        [Builder.ObjectAttribute] private readonly Button butRefresh;

        [Builder.ObjectAttribute] private readonly Label lblTitle;

        [Builder.ObjectAttribute] private readonly SearchEntry txtSearch;

        [Builder.ObjectAttribute] private readonly TreeStore entryStore;

        [Builder.ObjectAttribute] private readonly TreeModelFilter filterStore;

        [Builder.ObjectAttribute] private readonly TreeView treeVault;

        private readonly Daldevel.Hub.Interoperability.Entities.HubVault hubVault;

        private readonly HubInstance instance;

        private HubEntry[] hubEntries;

        public SelectDaldevelHubEntryWindow(HubInstance hubInstance, Daldevel.Hub.Interoperability.Entities.HubVault hubVault)
            : this(hubInstance, hubVault, BuilderHelper.CreateBuilder("Windows.Select.SelectDaldevelHubEntryWindow"))
        {
        }

        /// <summary>
        /// Definition keys kept by OnRefreshEntries; GetImage has an icon only for these same two
        /// keys, so the two lists must change together.
        /// </summary>
        private readonly string[] supportedEntryType = { "!WebLogin", "!Credentials" };

        private SelectDaldevelHubEntryWindow(HubInstance hubInstance, Daldevel.Hub.Interoperability.Entities.HubVault hubVault, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            
            BuilderHelper.Translate(this);

            instance = hubInstance;
            this.hubVault = hubVault;

            lblTitle.Text = BusinessResources.CredentialResolverConnectionType_DaldevelHub;

            // The vault root row always passes because its name equals the vault name, so matches
            // stay visible beneath it; the match ignores case, e.g. searching "MAIL" shows
            // "Gmail", and rows with no name string are hidden.
            filterStore.VisibleFunc = (model, iter) =>
            {
                var toCompare = model.GetValue(iter, NAME_COL_INDEX) as string;
                return toCompare != null && (toCompare == this.hubVault.Name || toCompare.ToLower().Contains(txtSearch.Text.ToLower()));
            };

            // The handlers here have no caller in this code, so they are reached through signals
            // the builder connects; clicking refresh here fills the tree once the fields above are
            // set.
            butRefresh.Click();
        }

        public HubEntry SelectedEntry
        {
            get
            {
                // Returns null when nothing is selected; the vault root row holds null in the
                // object column, so selecting it also gives null.
                if (!treeVault.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                    return null;

                return model.GetValue(iter, OBJECT_COL_INDEX) as HubEntry;
            }
        }

        private Image GetImage(string entryDefinitionKey)
        {
            Image image = null;
            if (entryDefinitionKey != null)
            {
                switch (entryDefinitionKey)
                {
                    case "!WebLogin":
                        image = ImageResources.DataEntryWebSmall;
                        break;
                    case "!Credentials":
                        image = ImageResources.CredentialDefaultSmall;
                        break;
                }
            }

            return image;
        }

        private void BuildTree()
        {
            entryStore.Clear();

            var vaultNode = entryStore.AppendValues(this.hubVault.Name, ImageResources.GroupFolderSmall.ToPixbuf(), null);

            foreach (var hubEntry in hubEntries)
            {
                // Each entry row stores the entry object itself in column 2, which is what
                // SelectedEntry returns.
                entryStore.AppendValues(vaultNode, hubEntry.Name, GetImage(hubEntry.EntryDefinitionKey).ToPixbuf(), hubEntry);
            }

            // Expanding is needed so the entries under the collapsed root node are visible right
            // away.
            treeVault.ExpandAll();
        }

        private void OnRefreshEntries(object sender, EventArgs args)
        {
            hubEntries = Daldevel.RemoteDesktopManager.Managers.DaldevelHubManager.GetEntries(this.instance, this.hubVault.ID);

            // A null or empty result returns before the tree is touched, so rows from an earlier
            // load stay shown.
            if (hubEntries == null || hubEntries.IsEmpty())
                return;

            hubEntries = hubEntries.Where(h => supportedEntryType.Contains(h.EntryDefinitionKey)).ToArray();
            BuildTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            // Refilter re-runs VisibleFunc on every row, and rows it shows again come back
            // collapsed, hence ExpandAll.
            filterStore.Refilter();
            treeVault.ExpandAll();
        }

        private void OnSelectionChanged(object sender, System.EventArgs args)
        {
            butOk.Sensitive = SelectedEntry != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Double-clicking a row acts as OK only when the current selection is an entry.
            if (butOk.Sensitive)
                butOk.Click();
        }
    }
}
