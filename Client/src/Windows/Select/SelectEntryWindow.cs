/*
 * Lets the user pick one saved connection from a tree that a ConnectionTreeView builds on the
 * builder's treeEntries widget. Callers pass the connections through LoadConnectionList, then read
 * SelectedConnection. Typing in the search box hands the text to the tree view's filter, and the
 * IsIncluded rule decides which connections stay. The OK button follows the tree's selection, and
 * a double-click goes through it.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Image = Daldevel.Drawing.Image;

namespace Client.Windows.Select
{
    /// <summary>
    /// Modal picker over a list of saved connections, supplied through LoadConnectionList.
    /// </summary>
    public class SelectEntryWindow : BaseModalDialog
    {
        [Builder.ObjectAttribute] private readonly SearchEntry txtSearch;

        [Builder.ObjectAttribute] private readonly TreeModelFilter filterEntries;

        [Builder.ObjectAttribute] private readonly TreeStore storeEntries;

        [Builder.ObjectAttribute] private readonly Button butOk;

        private readonly ConnectionTreeView treeView;

        public SelectEntryWindow()
            : this(BuilderHelper.CreateBuilder("Windows.Select.SelectEntryWindow"))
        {
        }

        private SelectEntryWindow(Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect runs first because it fills the builder-bound fields that the following
            // lines use.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            // IsIncluded matches names case-insensitively by upper-casing both sides, and a null
            // connection counts as included; for example, the search "srv" keeps "WebSrv01".
            treeView = new ConnectionTreeView(builder.GetRawObject("treeEntries"))
            {
                OnSelectionChange = source => ThreadManager.Invoke(() => { butOk.Sensitive = !source.CurrentConnections.IsNullOrEmpty(); }),
                OnDoubleClick = source =>
                {
                    // Prevent double click when no item is selected
                    if (butOk.Sensitive)
                        butOk.Click();
                },
                IsIncluded = connection => (connection?.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? true)
            };
        }

        public Connection SelectedConnection => treeView.CurrentConnection;

        /// <summary>
        /// The window builds no tree until this is called.
        /// </summary>
        public void LoadConnectionList(Connection[] connections)
        {
            treeView.LoadConnectionList(connections, false);
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            treeView.ApplyFilter(txtSearch.Text);
        }
    }
}
