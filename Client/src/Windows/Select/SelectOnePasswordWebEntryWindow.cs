/*
 * Lets the user pick an account from a list of vaults, shown as one root row with one child row
 * per vault and the vault's accounts below it. RefreshTree rebuilds the whole store on creation
 * and on each search change. A vault stays in the tree if its name or any of its account names
 * matches the search text. SelectedAccount returns the account held in the selected row, and the
 * OK button is enabled only while such a row is selected.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using PasswordManagerAccess.OnePassword;

namespace Client.Windows.Select
{
    public class SelectOnePasswordWebEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ACCOUNT = 2;

        [Builder.ObjectAttribute] private readonly SearchEntry txtSearch;

        [Builder.ObjectAttribute] private readonly TreeView treeVault;

        [Builder.ObjectAttribute] private readonly TreeStore storeVault;
        [Builder.ObjectAttribute] private readonly Button butOk;

        private readonly Vault[] vaults;

        public SelectOnePasswordWebEntryWindow(Vault[] vaults)
            : this(vaults, BuilderHelper.CreateBuilder("Windows.Select.SelectOnePasswordWebEntryWindow"))
        {
        }

        private SelectOnePasswordWebEntryWindow(Vault[] vaults, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.vaults = vaults;

            RefreshTree();
        }

        public Account SelectedAccount
        {
            get
            {
                if (!treeVault.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                    return null;

                // Root and vault rows store null in the account column, so selecting them returns
                // null.
                return (Account)model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
            }
        }

        private void RefreshTree()
        {
            // With no vaults the store is not cleared, leaving whatever it already holds.
            if (vaults == null)
                return;

            storeVault.Clear();

            var vaultNode = storeVault.AppendValues(UIResources.lblCredential, ImageResources.GroupFolderSmall.ToPixbuf(),
                null);

            foreach (Vault vault in vaults)
            {
                // Case-insensitive match on account names; if the search box is null the
                // comparison uses an empty string, which every name contains.
                Account[] filteredAccount = vault.Accounts.Where(x => x.Name.ToUpper().Contains(txtSearch?.Text.ToUpper() ?? string.Empty)).ToArray();
                
                bool includeVaultName = vault.Name.ToUpper().Contains(txtSearch?.Text.ToUpper() ?? string.Empty);
                bool includeChildren = filteredAccount.Length != 0;
                if (!includeVaultName && !includeChildren) continue;

                // A vault whose name matches shows all its accounts, e.g. searching "prod" lists
                // every account of vault "Production", while vault "Personal" shows only an
                // account named "prod-db".
                if (includeVaultName)
                    filteredAccount = vault.Accounts;

                var vaultNodeChild = storeVault.AppendValues(vaultNode, vault.Name,
                    ImageResources.GroupFolderSmall.ToPixbuf(), null);

                foreach (Account account in filteredAccount)
                    storeVault.AppendValues(vaultNodeChild, account.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), account);
            }

            // Rebuilt rows start collapsed, so the tree is expanded to show the accounts.
            treeVault.ExpandAll();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating a row confirms the dialog only if the selection is an account.
            if (butOk.Sensitive)
                butOk.Click();
        }
    }
}
