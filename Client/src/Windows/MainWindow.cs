/*
 * Builds the main window from a builder definition, then keeps its left navigation and its tab
 * area in step with UIManager.ViewMode. Three navigation views (vault tree, personal vault tree,
 * opened sessions) are created lazily and held in a named Stack, and RefreshViewBase chooses which
 * one to show and load for the current mode. Most selection and query members route to whichever
 * tree matches that mode. Search text is debounced through a timer before ApplyFilter runs. A
 * nesting counter lets callers suspend SetControlStates across batches of changes.
 */
using System;
using System.Timers;
using Client.Helpers;
using Client.Interfaces;
using Client.Menus;
using Client.Views.Navigation;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Action = System.Action;

namespace Client.Windows
{
    public class MainWindow : BaseWindow, ILinuxMainForm
    {
        [Builder.Object]
        private readonly RadioButton butNavFavorites;

        [Builder.Object]
        private readonly RadioButton butNavMRU;

        [Builder.Object]
        private readonly RadioButton butNavMyVault;

        [Builder.Object]
        private readonly RadioButton butNavOpenedSessions;

        [Builder.Object]
        private readonly RadioButton butNavVault;

        [Builder.Object]
        private readonly Notebook tabContainer;

        [Builder.Object]
        private readonly Box headerBox;

        [Builder.Object]
        private readonly Box navigationPanel;

        [Builder.Object]
        private readonly Stack navigationStack;

        [Builder.Object]
        private readonly Entry txtSearchEntry;

        private readonly Timer searchTimer;

        private NavigationConnectionTreeView connectionTreeView;

        /// <summary>
        /// Nesting depth of DisableSetControlStates calls that have not yet been matched by
        /// EnableSetControlStates. While it is above zero, SetControlStates does nothing.
        /// </summary>
        private int disableSetControlStatesCount;

        private NavigationOpenedSessionsView openedSessionsView;

        private NavigationPersonalConnectionTreeView personalConnectionTreeView;

        public MainWindow() : this(BuilderHelper.CreateBuilder("Windows.MainWindow"))
        {
        }

        private readonly MainMenu mainMenu = new MainMenu();

        /// <summary>
        /// Autoconnect must run first, because it fills the fields marked Builder.Object and wires
        /// the handlers that the rest of the constructor relies on. The tab container is handed to
        /// EmbeddedViewManager before the dashboard opens in it. The search timer is only created
        /// here; it is not started until the search text changes.
        /// </summary>
        private MainWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            headerBox.PackStart(mainMenu, false, true, 0);

            EmbeddedViewManager.TabContainer = tabContainer;
            EmbeddedViewManager.OpenDashboard();

            MainFormManager.CheckRegistration();

            if (OptionManager.Options.CheckForUpdateAtStartup && !OptionManager.Options.DisableAutoUpdate)
            {
                UpdateService.CheckForUpdateAsync(true, true);
            }

            UIManager.FrmMain = this;

            UIService.MainFormReady = true;

            this.searchTimer = new Timer(500);
            this.searchTimer.Elapsed += this.SearchTimer_Tick;
            UIManager.ViewMode = ViewMode.Vault;
        }

        public IForm ActiveMdiChild { get; }
        public bool IsMinimised { get; }
        public System.Collections.Generic.IEnumerable<IForm> MdiChildren { get; }
        /// <summary>
        /// The tree is chosen by the current mode: personal vault mode reads the personal tree, and
        /// every other mode, opened sessions included, reads the vault tree. The result is null
        /// while the matching view has not been created yet. The same rule holds for the other
        /// mode-dependent members below.
        /// </summary>
        public Connection CurrentConnection => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.CurrentConnection : this.connectionTreeView?.ConnectionTree.CurrentConnection;
        public Connection[] CurrentConnections { get; }
        public Connection[] CurrentConnectionsWithGroups => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups : this.connectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups;
        public Connection CurrentConnectionWithGroup => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.CurrentConnectionWithGroup : this.connectionTreeView?.ConnectionTree.CurrentConnectionWithGroup;
        public Connection CurrentFocusedConnection { get; }
        public string CurrentGroup => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.CurrentGroup : this.connectionTreeView?.ConnectionTree.CurrentGroup;
        public Connection CurrentGroupConnection => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.CurrentGroupConnection : this.connectionTreeView?.ConnectionTree.CurrentGroupConnection;

        /// <summary>
        /// The boolean members fall back to false rather than null when the matching tree view does
        /// not exist yet.
        /// </summary>
        public bool IsConnectionRootSelected => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.IsConnectionRootSelected ?? false : this.connectionTreeView?.ConnectionTree.IsConnectionRootSelected ?? false;
        protected bool IsDisableSetControlStates => this.disableSetControlStatesCount > 0;
        public bool IsGroupSelected => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree.IsGroupSelected ?? false : this.connectionTreeView?.ConnectionTree.IsGroupSelected ?? false;
        public ConnectionRootType RootType { get; }
        public string FilterText => this.Filter;
        public ITreeConnectionSource CurrentAllConnectionTree { get; }
        public bool ExecutingFirstLoad { get; set; }
        public string Filter { get; set; }
        public ITreeConnectionSource TreeSource => UIManager.ViewMode == ViewMode.PersonalVault ? this.personalConnectionTreeView?.ConnectionTree : this.connectionTreeView?.ConnectionTree;

        public void RefreshView(bool checkOnline)
        {
            this.RefreshViewBase(checkOnline);
        }

        public void RefreshViewChangeRepository(bool checkOnline)
        {
            this.RefreshViewBase(checkOnline);
        }

        /// <summary>
        /// Always works on the vault tree, whatever the mode. It throws if the vault view has never
        /// been created.
        /// </summary>
        public void SaveTreeState()
        {
            this.connectionTreeView.ConnectionTree.SaveTreeState();
        }

        /// <summary>
        /// In personal vault mode the selection is passed to the personal tree and then to the
        /// vault tree as well. In other modes only the vault tree receives it.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            if (UIManager.ViewMode == ViewMode.PersonalVault)
            {
                this.personalConnectionTreeView?.ConnectionTree.SelectConnection(connection, extendSelection);
            }

            this.connectionTreeView?.ConnectionTree.SelectConnection(connection, extendSelection);
        }

        public void SelectConnection(Connection connection)
        {
            this.SelectConnection(connection, false);
        }

        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            if (UIManager.ViewMode == ViewMode.PersonalVault)
            {
                this.personalConnectionTreeView?.ConnectionTree.SelectGroup(groupName, connectionRootType);
            }

            this.connectionTreeView?.ConnectionTree.SelectGroup(groupName, connectionRootType);
        }

        public void ToggleNavigation()
        {
            this.navigationPanel.Visible = !this.navigationPanel.Visible;
        }

        /// <summary>
        /// Tree state is saved only when a new filter starts from an empty one, or when smart
        /// auto-expand is disabled. For example, typing "web" into an empty box saves the expansion
        /// state. Clearing it back to "" leaves the saved state alone, and the vault branch then
        /// reloads it, which restores the tree as it was before filtering. The personal vault
        /// branch applies the filter but never restores state. In opened sessions mode no tree is
        /// filtered, but LastAppliedFilter is still updated.
        /// </summary>
        public void ApplyFilter()
        {
            if (string.IsNullOrEmpty(FilterManager.LastAppliedFilter) || OptionManager.Options.DisableSmartAutoExpandFilter)
            {
                this.SaveTreeState();
            }

            switch (UIManager.ViewMode)
            {
                case ViewMode.Vault:
                    this.connectionTreeView.ConnectionTree.ApplyFilter(this.FilterText);
                    if (string.IsNullOrEmpty(Filter))
                    {
                        this.connectionTreeView.ConnectionTree.LoadTreeState();
                    }

                    break;
                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView.ConnectionTree.ApplyFilter(this.FilterText);
                    break;
            }

            FilterManager.LastAppliedFilter = this.Filter;
        }

        public void DisableSetControlStates()
        {
            this.disableSetControlStatesCount++;
        }

        /// <summary>
        /// Each call undoes one DisableSetControlStates. With two disables outstanding, the first
        /// enable takes the count to 1 and does nothing. The second takes it to 0 and runs
        /// SetControlStates, unless shouldSetControlStates is false. Extra enables are clamped back
        /// to 0, so the count never goes negative.
        /// </summary>
        public void EnableSetControlStates(bool shouldSetControlStates = true)
        {
            this.disableSetControlStatesCount--;

            if (this.disableSetControlStatesCount <= 0)
            {
                this.disableSetControlStatesCount = 0;
                if (shouldSetControlStates)
                {
                    this.SetControlStates();
                }
            }
        }

        public void LoadAllConnectionView(bool saveState)
        {
            this.connectionTreeView.ConnectionTree.LoadConnectionList(ConnectionManager.Connections, saveState);
        }

        /// <summary>
        /// The tree is reloaded, together with the connection states, only when
        /// ConnectionManager.RefreshConnections reports true. Otherwise the current view is left as
        /// it is.
        /// </summary>
        public void RefreshAllConnectionView(bool saveState, bool checkOnline)
        {
            if (ConnectionManager.RefreshConnections())
            {
                ConnectionStateManager.RefreshConnectionStates();
                this.LoadAllConnectionView(saveState);
            }
        }

        public void RefreshDataSources()
        {
            this.connectionTreeView.RefreshDataSources();
            this.connectionTreeView.RefreshRepositories(false);
        }

        public void RefreshDashboard()
        {
            EmbeddedViewManager.RefreshDashboard(this);
        }

        public void RefreshRepositories()
        {
            this.connectionTreeView.RefreshRepositories(false);
        }

        public void RefreshSelectedDataSource()
        {
            this.connectionTreeView.ChangeDatasource();
        }

        /// <summary>
        /// Returns immediately while updates are suspended by the counter. The personal vault
        /// button is shown only when a data source is set and private connections are supported.
        /// </summary>
        public void SetControlStates()
        {
            if (this.IsDisableSetControlStates)
            {
                return;
            }

            this.mainMenu?.SetControlStates();
            this.butNavMyVault.Visible = DataSourceManager.DataSource != null && PrivateConnectionManager.IsSupported;
        }

        /// <summary>
        /// Updates the vault tree first, then reloads whichever other view is active, so opened
        /// sessions or the personal list reflect the new connection state.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            this.connectionTreeView.ConnectionTree.UpdateConnectedConnection(id, groupName, remoteAppName);

            this.RefreshOtherViews();
        }

        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            this.connectionTreeView.ConnectionTree.UpdateDisconnectedConnection(id, groupName, remoteAppName);

            this.RefreshOtherViews();
        }

        /// <summary>
        /// Vault mode needs nothing extra here, since the caller has already updated the vault
        /// tree.
        /// </summary>
        protected void RefreshOtherViews()
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.OpenedSession:
                    this.RefreshOpenedConnectionView(true);
                    break;
                case ViewMode.PersonalVault:
                    this.personalConnectionTreeView.LoadPersonalConnections();
                    break;
            }
        }

        /// <summary>
        /// ConnectBefore runs this handler ahead of the default handlers. Only button 3, the right
        /// mouse button, opens the embedded menu; any other click passes through untouched.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnTabClicked(object sender, ButtonPressEventArgs args)
        {
            if (args.Event.Button != 3)
            {
                return;
            }

            EmbeddedViewManager.OpenEmbeddedMenu();
        }

        /// <summary>
        /// Only the button becoming active, in a mode that differs from the current one, changes
        /// the mode. A radio button being deactivated, or a repeat selection, is ignored.
        /// </summary>
        private void OnNavOpenedSessions(object sender, EventArgs args)
        {
            if (!(sender is RadioButton button) || !button.Active || UIManager.ViewMode == ViewMode.OpenedSession)
            {
                return;
            }

            UIManager.ViewMode = ViewMode.OpenedSession;
        }

        /// <summary>
        /// Creates the view once and registers it in the stack under its type name. Later calls
        /// only switch the stack to that name, with no transition.
        /// </summary>
        private void OnNavOpenedSessions()
        {
            if (this.openedSessionsView == null)
            {
                this.openedSessionsView = new NavigationOpenedSessionsView();
                this.navigationStack.AddNamed(this.openedSessionsView, this.openedSessionsView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.openedSessionsView.GetType().ToString(), StackTransitionType.None);
        }

        /// <summary>
        /// The search box is cleared before the mode changes, so the previous view's filter text
        /// does not carry over.
        /// </summary>
        private void OnNavPersonalVault(object sender, EventArgs args)
        {
            if (!(sender is RadioButton button) || !button.Active || UIManager.ViewMode == ViewMode.PersonalVault)
            {
                return;
            }

            this.txtSearchEntry.Text = string.Empty;
            UIManager.ViewMode = ViewMode.PersonalVault;
        }

        private void OnNavPersonalVault()
        {
            if (this.personalConnectionTreeView == null)
            {
                this.personalConnectionTreeView = new NavigationPersonalConnectionTreeView();
                this.navigationStack.AddNamed(this.personalConnectionTreeView, this.personalConnectionTreeView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.personalConnectionTreeView.GetType().ToString(), StackTransitionType.None);
        }

        private void OnNavVault(object sender, EventArgs args)
        {
            if (!(sender is RadioButton button) || !button.Active || UIManager.ViewMode == ViewMode.Vault)
            {
                return;
            }

            this.txtSearchEntry.Text = string.Empty;
            UIManager.ViewMode = ViewMode.Vault;
        }

        private void OnNavVault()
        {
            if (this.connectionTreeView == null)
            {
                this.connectionTreeView = new NavigationConnectionTreeView();
                this.navigationStack.AddNamed(this.connectionTreeView, this.connectionTreeView.GetType().ToString());
            }

            this.navigationStack.SetVisibleChildFull(this.connectionTreeView.GetType().ToString(), StackTransitionType.None);
        }

        /// <summary>
        /// Debounces typing. Restarting the 500 ms timer on every change means the filter is
        /// applied once, half a second after the last keystroke.
        /// </summary>
        private void OnSearchChanged(object sender, EventArgs args)
        {
            if (!(sender is SearchEntry entry))
            {
                return;
            }

            this.Filter = entry.Text;
            this.searchTimer.Stop();
            this.searchTimer.Start();
        }

        /// <summary>
        /// With no argument the opened sessions list is only refreshed. With a value, the
        /// connections are reloaded first, and the refresh runs with AutoRefresh turned off; the
        /// given value is then restored. RefreshOtherViews passes true.
        /// </summary>
        private void RefreshOpenedConnectionView(bool? autoRefresh = null)
        {
            if (autoRefresh == null)
            {
                this.openedSessionsView.RefreshOpenedSessions();
            }
            else
            {
                ConnectionManager.RefreshConnections();

                this.openedSessionsView.AutoRefresh = false;
                this.openedSessionsView.RefreshOpenedSessions();
                this.openedSessionsView.AutoRefresh = autoRefresh.Value;
            }
        }

        /// <summary>
        /// If a radio button's handler fires when Active is set here, it returns early, because the
        /// mode already matches. The finally block runs SetControlStates even on the early return
        /// for an unsupported personal vault, and after an exception, which is only written to the
        /// console.
        /// </summary>
        private void RefreshViewBase(bool checkOnline)
        {
            try
            {
                // Each branch first creates and shows the view through its OnNav helper, then
                // loads it. The load calls dereference fields that are null until that helper has
                // run once. The personal vault goes away with a data source that has none, and
                // the view with it.
                if (UIManager.ViewMode == ViewMode.PersonalVault && !PrivateConnectionManager.IsSupported)
                {
                    UIManager.ViewMode = ViewMode.Vault;
                    return;
                }

                switch (UIManager.ViewMode)
                {
                    case ViewMode.Vault:
                        this.butNavVault.Active = true;
                        this.OnNavVault();
                        this.RefreshAllConnectionView(true, checkOnline);
                        break;
                    case ViewMode.PersonalVault:
                        this.butNavMyVault.Active = true;
                        this.OnNavPersonalVault();
                        this.personalConnectionTreeView.LoadPersonalConnections();
                        break;
                    case ViewMode.OpenedSession:
                        this.butNavOpenedSessions.Active = true;
                        this.OnNavOpenedSessions();
                        this.openedSessionsView.RefreshOpenedSessions();
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                this.SetControlStates();
            }
        }

        /// <summary>
        /// Selects the connection of the newly shown tab in the vault tree, whatever the mode.
        /// Nothing happens if the option is off, if the current connection is already focused, or
        /// if the page is not a connection container.
        /// </summary>
        private void OnTabChanged(object sender, SwitchPageArgs args)
        {
            if (!OptionManager.Options.AutoFocusItemOnTabSelect)
            {
                return;
            }

            if (EmbeddedViewManager.IsConnectionFocused(this.CurrentConnection))
            {
                return;
            }

            if (!(this.tabContainer.CurrentPageWidget is IFormConnectionContainer form))
            {
                return;
            }

            Connection connection = form.EmbeddedView.Connection;
            this.connectionTreeView.ConnectionTree.SelectConnection(connection);
        }

        private void OnToggleTopPane(object sender, EventArgs args)
        {
            this.mainMenu.Visible = !this.mainMenu.Visible;
        }

        /// <summary>
        /// The timer repeats by default, so it is stopped to make each debounce fire once. The
        /// Elapsed event of System.Timers.Timer runs on a thread-pool thread, so ApplyFilter is
        /// passed to ThreadManager.Invoke instead of being called directly.
        /// </summary>
        private void SearchTimer_Tick(object sender, EventArgs args)
        {
            this.searchTimer.Stop();
            ThreadManager.Invoke(new Action(this.ApplyFilter), false, false);
        }

        /// <summary>
        /// Setting RetVal to true stops GTK from destroying the window. The window therefore stays
        /// open whenever QuitApplication returns false.
        /// </summary>
        private void Window_DeleteEvent(object sender, DeleteEventArgs a)
        {
            if (!ActionManager.QuitApplication()) a.RetVal = true;
        }
    }
}
