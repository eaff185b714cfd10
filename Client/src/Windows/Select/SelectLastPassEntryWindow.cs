/*
 * Lets the user pick a password manager account from a tree that mirrors the account folder paths.
 * It is built from either an account list plus a root label, or a credentials connection, which
 * initialises LastPassService to load the accounts and reads the account name from the connection.
 * BuildTree clears the store and rebuilds it on every search change, keeping only accounts whose
 * name contains the search text. GetGroupNode turns a backslash path into nested folder rows,
 * reusing folder rows it already made. SelectedAccount returns the account stored in the selected
 * row, and the OK button is enabled only when that row holds an account.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using PasswordManagerAccess.LastPass;

namespace Client.Windows.Select
{
    public class SelectLastPassEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Column order is name, icon, account; only the account column is read by index, in
        /// SelectedAccount.
        /// </summary>
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ACCOUNT = 2;

        [Builder.ObjectAttribute] private readonly SearchEntry txtSearch;

        [Builder.ObjectAttribute] private readonly TreeView treeAccount;

        [Builder.ObjectAttribute] private readonly TreeStore storeAccount;
        [Builder.ObjectAttribute] private readonly Button butOk;

        private readonly string accountName;

        /// <summary>
        /// Stays null if the service fails to initialise, and BuildTree then leaves the tree empty.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<Account> accountList;

        public SelectLastPassEntryWindow(System.Collections.Generic.IEnumerable<Account> accountList, string accountName)
            : this(null, accountList, accountName, BuilderHelper.CreateBuilder("Windows.Select.SelectLastPassEntryWindow"))
        {
        }

        public SelectLastPassEntryWindow(CredentialsConnection credentialsConnection)
            : this(credentialsConnection, null, null, BuilderHelper.CreateBuilder("Windows.Select.SelectLastPassEntryWindow"))
        {
        }


        private SelectLastPassEntryWindow(CredentialsConnection credentialsConnection, System.Collections.Generic.IEnumerable<Account> accountList, string accountName, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.accountList = accountList;
            this.accountName = accountName;

            if (credentialsConnection != null)
            {
                // A connection supplied through the public constructor always arrives with both
                // values null, so the service is queried in that case.
                if (this.accountList == null || this.accountName == null)
                {

                    LastPassService.Init(credentialsConnection);

                    if (LastPassService.IsInitialized)
                    {
                        this.accountList = LastPassService.AccountList();
                        this.accountName = credentialsConnection.LastPassAccountName;
                    }
                }
            }

            BuildTree();
        }

        public Account SelectedAccount
        {
            get
            {
                if (!treeAccount.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                    return null;

                // Folder and root rows hold null in this column, so the cast yields null for them.
                return (Account) model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
            }
        }

        private void BuildTree()
        {
            storeAccount.Clear();

            if (accountList == null)
                return;

            TreeIter rootNode = storeAccount.AppendValues(accountName, ImageResources.GroupFolderSmall.ToPixbuf(), null);

            foreach (Account account in accountList)
            {
                // Case-insensitive name match done by upper-casing both sides; an empty search
                // keeps every account.
                if (!account.Name.ToUpper().Contains(txtSearch.Text.ToUpper()))
                    continue;

                // A path of "(none)" marks an account without a folder; it becomes empty so the
                // account goes straight under the root.
                string path = account.Path == "(none)" ? string.Empty : account.Path;

                // Rows with this URL only describe a folder, so they create the folder path and
                // add no selectable row.
                if (account.Url == "http://group")
                    GetGroupNode(path, rootNode);
                else
                {
                    TreeIter parentNode = string.IsNullOrEmpty(path) ? rootNode : GetGroupNode(path, rootNode);
                    storeAccount.AppendValues(parentNode, account.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), account);
                }
            }

            treeAccount.ExpandAll();
        }

        private TreeIter GetGroupNode(string groupString, TreeIter rootNode)
        {
            // Empty segments are dropped, so "Work\\\\Servers" and "\\Work\\Servers" both give
            // "Work" then "Servers"; an empty path returns rootNode unchanged.
            var groupQueue = new System.Collections.Generic.Queue<string>(groupString.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries));

            TreeIter lastNode = rootNode;
            TreeIter iter;
            foreach (string subGroup in groupQueue)
            {
                if (!storeAccount.IterHasChild(lastNode))
                    lastNode = storeAccount.AppendValues(lastNode, subGroup, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                else
                {
                    // Walks the siblings of lastNode, comparing each name column with the segment;
                    // the loop stops at a match or after the last child.
                    storeAccount.IterChildren(out iter, lastNode);

                    bool found;
                    do
                        found = (storeAccount.GetValue(iter, 0)?.ToString() ?? string.Empty).Equals(subGroup);
                    while (!found && storeAccount.IterNext(ref iter));

                    // With "Work\\Servers", a first call adds both folders and a second call finds
                    // and reuses them, so accounts in the same path share one branch.
                    lastNode = found ? iter : storeAccount.AppendValues(lastNode, subGroup, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                }
            }

            return lastNode;
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            // Search rebuilds the whole store rather than filtering it, so folders only appear
            // when a matching account or group row needs them.
            BuildTree();
        }

        private void OnSelectionChange(object sender, System.EventArgs args)
        {
            butOk.Sensitive = SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Row activation confirms only when the OK button is already enabled for an account
            // row.
            if (butOk.Sensitive)
                butOk.Click();
        }
    }
}
