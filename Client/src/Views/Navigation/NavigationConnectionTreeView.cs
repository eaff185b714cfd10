using System;
using System.Linq;
using System.Runtime.InteropServices;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Navigation
{
    /// <summary>
    /// The vault navigation: the data source chooser above the tree of its entries.
    /// </summary>
    public class NavigationConnectionTreeView : Box
    {
        [Builder.Object]
        private readonly ComboBoxText cboDataSources;

        private bool refreshingDataSources;

        public NavigationConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationConnectionTreeView"))
        {
        }

        private NavigationConnectionTreeView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.ConnectionTree = CreateConnectionTree(builder, ViewMode.Vault);
            this.RefreshDataSources();
        }

        public ConnectionTreeView ConnectionTree { get; }

        /// <summary>
        /// Shows the current data source in the chooser.
        /// </summary>
        public void ChangeDatasource()
        {
            this.refreshingDataSources = true;
            this.cboDataSources.Active = Array.IndexOf(DataSourceService.DataSources, DataSourceService.DataSource);
            this.refreshingDataSources = false;
        }

        public void RefreshDataSources()
        {
            this.refreshingDataSources = true;
            this.cboDataSources.RemoveAll();
            foreach (var dataSource in DataSourceService.DataSources)
            {
                this.cboDataSources.AppendText(dataSource.Name);
            }

            this.refreshingDataSources = false;
            this.ChangeDatasource();
        }

        /// <summary>
        /// Reloads the tree, after reading the entries again when asked.
        /// </summary>
        public void RefreshRepositories(bool refreshConnections)
        {
            if (refreshConnections)
            {
                ConnectionManager.RefreshConnections();
            }

            this.ConnectionTree.LoadConnectionList(ConnectionManager.Connections);
        }

        /// <summary>
        /// Wraps the layout's tree "treeConnections" as a connection tree over a filtered store of
        /// the four columns that ConnectionTreeView uses.
        /// </summary>
        internal static ConnectionTreeView CreateConnectionTree(Builder builder, ViewMode viewMode)
        {
            // The model is set on the native tree before it is wrapped, since the wrapper's
            // constructor reads it; a second managed wrapper of one widget is not allowed.
            var treeView = builder.GetRawOwnedObject("treeConnections");
            var store = new TreeStore(typeof(Pixbuf), typeof(string), typeof(object), typeof(bool));
            gtk_tree_view_set_model(treeView, new TreeModelFilter(store, null).Handle);

            var tree = new ConnectionTreeView(treeView) { ViewMode = viewMode };
            tree.Selection.Mode = Gtk.SelectionMode.Multiple;
            tree.OnSelectionChange = source =>
            {
                UIManager.FrmMain?.SetControlStates();
                EmbeddedViewManager.RefreshDashboard(UIManager.FrmMain);
            };
            tree.OnDoubleClick = source => ActionStateManager.OpenSessionState.Command(source);

            // The tree raises it off the UI thread, once its own handler has selected the row
            // clicked.
            tree.OnRightClick = source => ThreadManager.Invoke(() => MenuHelper.PopupAtPointer(new SessionMenu(source), tree), true, true);
            return tree;
        }

        [DllImport("libgtk-3.so.0")]
        private static extern void gtk_tree_view_set_model(IntPtr treeView, IntPtr model);

        private void OnDataSourceChanged(object sender, EventArgs args)
        {
            var index = this.cboDataSources.Active;
            if (this.refreshingDataSources || index < 0 || DataSourceService.DataSources.ElementAtOrDefault(index) == DataSourceService.DataSource)
            {
                return;
            }

            DataSourceService.ChangeDataSource(DataSourceService.DataSources[index]);

            // The tree shows the new data source even when its entries could not be read, which
            // leaves RefreshView without a reload.
            this.RefreshRepositories(false);
            UIManager.FrmMain.RefreshView(true);
        }
    }
}
