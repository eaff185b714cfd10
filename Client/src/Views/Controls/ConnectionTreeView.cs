/*
 * Shows connections in a GTK tree whose view model is a TreeModelFilter over a TreeStore with four
 * columns: icon, display text, tag object and visibility flag. LoadConnectionList rebuilds the
 * store from scratch: it adds a sessions root, creates nested group rows from backslash-separated
 * group paths (cached in groupNodes), then appends connection rows and optionally their
 * sub-connections. ApplyFilter rewrites the visibility column and refilters. The selection
 * properties read tags back through the filter and expand a group row into its group connection
 * plus all descendant connections. Expansion state is saved before and restored after each reload,
 * and the Update methods swap a row's icon when a session opens or closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Windows;
using Core.Extensions;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType;

namespace Client.Views.Controls
{
    /// <summary>
    /// A group is a row tagged with a StringTag holding its full backslash path, the sessions root
    /// is tagged with an IntTag, and every other tagged row holds a Connection that is never a
    /// container, because LoadConnectionInTreeNode returns before appending containers.
    /// </summary>
    public class ConnectionTreeView : TreeView, ITreeConnectionSource
    {
        /// <summary>
        /// Column indices of the TreeStore; every AppendValues call passes values in this order:
        /// image, text, tag, visible.
        /// </summary>
        private const int CONN_TREE_COLUMN_IMAGE = 0;
        private const int CONN_TREE_COLUMN_NAME = 1;

        /// <summary>
        /// Public so callers can read a row's tag, which is a Connection, a StringTag group path or
        /// the root's IntTag.
        /// </summary>
        public const int CONN_TREE_COLUMN_TAG = 2;
        /// <summary>
        /// Bound to the filter's VisibleColumn in the constructor, so a false value hides the row,
        /// and with it its subtree, after Refilter.
        /// </summary>
        private const int CONN_TREE_COLUMN_VISIBLE = 3;

        /// <summary>
        /// Value stored in the sessions root's IntTag, which replaces the StringTag that AddNode
        /// first gave it.
        /// </summary>
        public const int SESSION_ROOT_TAG = 0;
        /// <summary>
        /// Stays false until the first LoadConnectionList finishes, so the first load does not save
        /// the state of a still-empty tree.
        /// </summary>
        private bool firstLoadDone;

        /// <summary>
        /// Group row cache, keyed by the parent of the row passed to GetGroupsDictionary, or the
        /// row itself when it is top-level. For "A\B\C" under the root, "A" and "A\B" are stored in
        /// the root's dictionary and "A\B\C" in A's dictionary, each by full path.
        /// </summary>
        private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();

        /// <summary>
        /// Set only by ApplyFilter: true while a non-empty filter text is applied; read through
        /// IsFiltered.
        /// </summary>
        private bool isFiltered;

        /// <summary>
        /// Row predicate used only by ApplyFilter; it receives null for rows whose tag resolves to
        /// no connection, such as the sessions root.
        /// </summary>
        public Func<Connection, bool> IsIncluded { private get; set; } = connection => FilterManager.Include(connection, false);

        /// <summary>
        /// Wraps an existing native widget, so the filter model may already be attached; the
        /// visible column is bound only when it is a TreeModelFilter.
        /// </summary>
        public ConnectionTreeView(IntPtr raw) : base(raw)
        {
            ButtonPressEvent += OnButtonPressed;
            RowActivated += OnRowActivated;
            Selection.Changed += OnTreeSelectionChanged;
            // PopupMenu fires for keyboard-requested menus, so the right-click callback also runs
            // without a mouse.
            PopupMenu += (o, args) =>
            {
                OnRightClick?.Invoke(this);
            };

            ConnectionTreeStateHelper = new ConnectionTreeStateHelper(this);

            if (Model is TreeModelFilter treeModelFilter)
            {
                treeModelFilter.VisibleColumn = CONN_TREE_COLUMN_VISIBLE;
            }
        }

        /// <summary>
        /// With a group row selected, this returns the group's connection, because
        /// GetGroupConnections adds it before the descendants.
        /// </summary>
        public Connection CurrentConnection
        {
            get
            {
                Connection[] currentConnections = CurrentConnections;
                if (currentConnections.Length == 0)
                {
                    return null;
                }

                return currentConnections[0];
            }
        }

        public Connection[] CurrentConnections
        {
            get
            {
                // Selected paths belong to the filter model, so the iters and values below are
                // read through the filter, and only visible rows can be selected.
                var trees = Selection.GetSelectedRows();
                if (trees.IsEmpty())
                {
                    return new Connection[] { };
                }

                var connections = new List<Connection>();

                foreach (var path in trees)
                {
                    if (Model.GetIter(out var iter, path))
                    {
                        var tag = Model.GetValue(iter, CONN_TREE_COLUMN_TAG);

                        if (!(tag is Connection conn))
                        {
                            // Any row not tagged with a Connection (a group, the root or a
                            // placeholder) expands to its group connection, when it has a
                            // StringTag, followed by every connection beneath it.
                            var tags = GetGroupConnections(Model, iter, true);

                            // The first expansion is added as is; later ones add only connections
                            // not already present by reference, so overlapping selections (a group
                            // and its subgroup) give no duplicates.
                            if (connections.Count == 0)
                            {
                                connections.AddRange(tags);
                                continue;
                            }

                            foreach (var c in tags)
                            {
                                if (!(connections.Exists(c1 => ReferenceEquals(c1, c))))
                                {
                                    connections.Add(c);
                                }
                            }

                            continue;
                        }

                        // Only a directly selected row is dropped when it is a container;
                        // containers that come from a group expansion stay in the list.
                        if (!(connections.Exists(c => ReferenceEquals(c, conn))) &&
                            conn.ConnectionType != ConnectionType.Container)
                        {
                            connections.Add(conn);
                        }
                    }
                }

                return connections.ToArray();
            }
        }

        /// <summary>
        /// Same walk as CurrentConnections, except directly selected container connections are
        /// kept.
        /// </summary>
        public Connection[] CurrentConnectionsWithGroups
        {
            get
            {
                var paths = Selection.GetSelectedRows();
                if (paths.IsEmpty())
                {
                    return new Connection[] { };
                }

                var connections = new List<Connection>();

                foreach (var path in paths)
                {
                    if (Model.GetIter(out var iter, path))
                    {
                        var tag = Model.GetValue(iter, CONN_TREE_COLUMN_TAG);

                        if (!(tag is Connection conn))
                        {
                            var tags = GetGroupConnections(Model, iter, true);

                            if (connections.Count == 0)
                            {
                                connections.AddRange(tags);
                                continue;
                            }

                            foreach (var c in tags)
                            {
                                if (!connections.Exists(c1 => ReferenceEquals(c1, c)))
                                {
                                    connections.Add(c);
                                }
                            }

                            continue;
                        }

                        if (!connections.Exists(c => ReferenceEquals(c, conn)))
                        {
                            connections.Add(conn);
                        }
                    }
                }

                return connections.ToArray();
            }
        }

        /// <summary>
        /// Each access of CurrentConnectionsWithGroups walks the selection again, so this evaluates
        /// it twice when something is selected.
        /// </summary>
        public Connection CurrentConnectionWithGroup
        {
            get
            {
                if (CurrentConnectionsWithGroups.Length == 0)
                {
                    return null;
                }

                return CurrentConnectionsWithGroups[0];
            }
        }

        public Connection CurrentFocusedConnection { get; }

        /// <summary>
        /// Returns an empty string for the sessions root and null when no group row is selected.
        /// Otherwise it returns the GroupMain of the selected group's connection.
        /// </summary>
        public string CurrentGroup
        {
            get
            {
                if (IsConnectionRootSelected)
                {
                    return string.Empty;
                }

                if (!IsGroupSelected)
                {
                    return null;
                }

                return CurrentConnection?.GroupMain;
            }
        }

        /// <summary>
        /// Resolves the selected group to a real group connection if one exists, else to a virtual
        /// one. Encryption view mode builds the virtual one through ConnectionService instead of
        /// ConnectionManager.
        /// </summary>
        public Connection CurrentGroupConnection
        {
            get
            {
                if (!IsGroupSelected)
                {
                    return null;
                }

                var currentGroup = CurrentGroup;

                // IsConnectionRootSelected cannot be true here, since the root carries an IntTag
                // and IsGroupSelected then fails, so this branch covers a null or empty GroupMain.
                if (string.IsNullOrEmpty(currentGroup))
                {
                    if (UIService.ViewMode != ViewMode.Encryption)
                    {
                        return ConnectionManager.GetVirtualGroupConnection(currentGroup);
                    }

                    return ConnectionService.CreateVirtualGroupConnection(currentGroup);
                }

                var connectionGroup = FindConnectionGroup(currentGroup);

                if (connectionGroup != null)
                {
                    return connectionGroup;
                }

                if (UIService.ViewMode != ViewMode.Encryption)
                {
                    return ConnectionManager.GetVirtualGroupConnection(currentGroup);
                }

                return ConnectionService.CreateVirtualGroupConnection(currentGroup);
            }
        }

        /// <summary>
        /// Looks only at the first selected row.
        /// </summary>
        public bool IsConnectionRootSelected
        {
            get
            {
                var selectedRows = Selection.GetSelectedRows();

                if (selectedRows.IsEmpty())
                {
                    return false;
                }

                if (Model.GetIter(out var iter, selectedRows[0]))
                {
                    // SessionsRoot is a store iter, so it is converted into a filter iter before
                    // it is compared with the selected filter iter.
                    return iter.Equals((Model as TreeModelFilter)?.ConvertChildIterToIter(SessionsRoot));
                }

                return false;
            }
        }

        /// <summary>
        /// Favorites-only filtering counts only when UseOptionFilter is set; otherwise the option
        /// is ignored.
        /// </summary>
        public bool IsFavorites
        {
            get
            {
                if (!UseOptionFilter)
                {
                    return false;
                }

                return OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter;
            }
        }

        /// <summary>
        /// True while favorites-only filtering is on or a text filter is applied; it decides
        /// whether LoadConnectionList prebuilds groups and whether the root text gets suffixes.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                if (IsFavorites)
                {
                    return true;
                }

                return isFiltered;
            }
        }

        /// <summary>
        /// Always false in the Favorites view mode; otherwise true when the first selected row
        /// carries a StringTag.
        /// </summary>
        public bool IsGroupSelected
        {
            get
            {
                if (ViewMode == ViewMode.Favorites)
                {
                    return false;
                }

                var selectedRows = Selection.GetSelectedRows();

                if (selectedRows.IsEmpty())
                {
                    return false;
                }

                if (Model.GetIter(out var iter, selectedRows[0]))
                {
                    // The sessions root holds an IntTag, so it never counts as a group;
                    // placeholder rows made by AddNode do count.
                    return Model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag;
                }

                return false;
            }
        }

        public ConnectionRootType RootType { get; }

        public Action<IConnectionSource> OnDoubleClick { get; set; }

        public Action<IConnectionSource> OnRightClick { get; set; }

        public Action<IConnectionSource> OnSelectionChange { get; set; }

        public bool UseOptionFilter { get; set; }

        public ViewMode ViewMode { get; set; }

        /// <summary>
        /// Null when the view's model is not a filter over a TreeStore; the store's iters differ
        /// from the filter iters used for selection.
        /// </summary>
        private TreeStore ConnectionStore => ((Model as TreeModelFilter)?.ChildModel as TreeStore);

        private ConnectionTreeStateHelper ConnectionTreeStateHelper { get; }

        /// <summary>
        /// Iter into ConnectionStore, reassigned on each successful LoadConnectionList.
        /// </summary>
        private TreeIter SessionsRoot { get; set; }

        /// <summary>
        /// With empty text every row is shown again. Otherwise each row is shown when IsIncluded
        /// accepts its connection, and every ancestor of a shown row is forced visible so the match
        /// stays reachable.
        /// </summary>
        public void ApplyFilter(string filterText)
        {
            var connectionStore = ConnectionStore;

            if (string.IsNullOrEmpty(filterText))
            {
                isFiltered = false;

                // Returning false from the Foreach callback continues the walk over all rows.
                connectionStore?.Foreach((model, path, iter) =>
                {
                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, true);

                    return false;
                });
            }
            else
            {
                isFiltered = true;

                // Foreach visits a parent before its children, so an ancestor hidden at its own
                // visit can still be shown again by a later matching descendant.
                connectionStore?.Foreach((model, path, iter) =>
                {
                    var tag = model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    Connection conn;
                    if (tag is Connection tagConnection)
                    {
                        conn = tagConnection;
                    }
                    else if (tag is StringTag groupTag)
                    {
                        conn = FindConnectionGroup(groupTag.Value, false);
                    }
                    else
                    {
                        conn = null;
                    }

                    // Group rows are judged by their group connection, looked up with allowNull
                    // false; the root and other rows pass null.
                    bool show = IsIncluded(conn);
                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, show);
                    if (show)
                    {
                        // Walks up through the store, not the filter, so it also reaches ancestors
                        // that are currently hidden.
                        while (model.IterParent(out var parentIter, iter))
                        {
                            model.SetValue(parentIter, CONN_TREE_COLUMN_VISIBLE, true);
                            iter = parentIter;
                        }
                    }

                    return false;
                });
            }

            (Model as TreeModelFilter)?.Refilter();

            // A filtered tree is fully expanded so matches are visible; an unfiltered one goes
            // back to only the root expanded and selected.
            if (isFiltered)
            {
                ExpandAll();
            }
            else
            {
                ExpandRoot();
            }
        }

        public void BeginRefreshView(bool checkOnline)
        {
        }

        /// <summary>
        /// Renames the first selected connection or group after edit and permission checks, then
        /// refreshes all connections. Declining the dialog changes nothing.
        /// </summary>
        public void BeginRename()
        {
            var connection = CurrentConnection;

            if (connection == null)
            {
                return;
            }

            if (!SecurityManager.EnableEdit(connection))
            {
                return;
            }

            var canSaveResult = SecurityManager.CanEdit(connection);

            if (!canSaveResult.Result)
            {
                UIService.ShowAccessDenied(canSaveResult);

                return;
            }

            var newNameDialog = new EnterNewNameDialog(connection.Name);

            try
            {
                // Only a Yes response renames; any other response returns, and the finally block
                // still destroys the dialog.
                if ((ResponseType)newNameDialog.Run() != ResponseType.Yes)
                {
                    return;
                }

                // Group names are cleaned and made full paths: parent "Servers" and entered
                // "\Web\\Prod\" become "Web\Prod" after trimming outer backslashes and collapsing
                // doubled ones, giving "Servers\Web\Prod".
                if (connection.ConnectionType == ConnectionType.Container)
                {
                    var newName = newNameDialog.Name;

                    newName = newName.Trim('\\');
                    while (newName.Contains("\\\\"))
                    {
                        newName = newName.Replace("\\\\", "\\");
                    }

                    var groupPrefix = string.Empty;
                    if (!string.IsNullOrEmpty(connection.ParentGroupName))
                    {
                        groupPrefix = connection.ParentGroupName + "\\";
                    }

                    var existingName = connection.GroupMain;
                    var newFullName = groupPrefix + newName;
                    // An unchanged full path returns early without a rename or refresh.
                    if (existingName == newFullName)
                    {
                        return;
                    }

                    ActionManager.RenameGroup(existingName, newFullName, Guid.Empty);
                }
                else
                {
                    connection.Name = newNameDialog.Name;
                    // A child connection is saved through its parent, so the whole parent
                    // connection is written back to the main data source.
                    if (connection.IsChild)
                    {
                        ConnectionService.SaveConnection(ConnectionService.DataSource, connection.Parent, null, ConnectionDataSourceDestination.MainDataSource);
                    }
                    else
                    {
                        ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.MainDataSource);
                    }
                }

                // Reloads the connections so the tree shows the new name.
                ActionManager.RefreshConnections();
            }
            finally
            {
                // Runs on every exit path, including the early returns and exceptions from the
                // save.
                newNameDialog.Destroy();
            }
        }

        public void EndRefreshView(bool checkOnline)
        {
        }

        public void ExpandGroup(string groupName, ConnectionRootType connectionRootType)
        {
        }

        public void NotifyCurrentConnectionListChanged()
        {
        }

        public void RefreshView(bool checkOnline)
        {
        }

        public void RefreshViewChangeRepository(bool checkOnline)
        {
        }

        /// <summary>
        /// Rebuilds the whole tree. Steps, in order: save expansion state, clear, show a
        /// placeholder row when unlicensed or disconnected, add the root, prebuild groups when
        /// unfiltered, append connections, then restore expansion and reselect the previous
        /// connection.
        /// </summary>
        public void LoadConnectionList(Connection[] connections, bool saveState = true)
        {
            // Read before the store is cleared, since clearing loses the selection.
            var current = CurrentConnection;

            // Skipped on the first load and in the Favorites view, whose state is never restored
            // below.
            if (firstLoadDone && saveState && ViewMode != ViewMode.Favorites)
            {
                ConnectionTreeStateHelper.SaveState();
            }

            ClearConnectionTree();

            // An enterprise data source without a ready enterprise registration shows only a
            // selected message row; SessionsRoot is not reassigned.
            if (DataSourceManager.DataSource.IsEnterpriseDataSource)
            {
                if (!RegistrationManager.IsReady || !RegistrationManager.IsEnterpriseEdition)
                {
                    var notLicensedEnterprise = AddNode(UIResources.lblNoEnterpriseLicenseFound);

                    Selection.SelectPath(ConnectionStore.GetPath(notLicensedEnterprise));

                    return;
                }
            }

            // Not connected and not offline: a single message row, locked or not-connected text,
            // is shown and selected instead of the tree.
            if (!ConnectionManager.IsReady && !OfflineManager.IsOffline)
            {
                var notConnected =
                    AddNode(RepositoryManager.IsLocked ? UIResources.lblLocked : UIResources.lblNotConnected);

                Selection.SelectPath(ConnectionStore.GetPath(notConnected));

                return;
            }

            // The root is added with a StringTag and then retagged with an IntTag so that it is
            // not treated as a group.
            SessionsRoot = AddNode(GetRootText());
            ConnectionStore.SetValue(SessionsRoot, CONN_TREE_COLUMN_TAG, new IntTag(SESSION_ROOT_TAG));

            // An empty list still shows the root, expanded and selected.
            if (connections.Length == 0)
            {
                ExpandRoot();
                return;
            }

            // When unfiltered, group rows are created first, so they come before the connection
            // rows under each parent.
            if (!IsFiltered)
            {
                var conns = GroupConnectionService.GetConnectionGroupList(connections, false, true);

                foreach (var conn in conns)
                {
                    switch (conn.ConnectionType)
                    {
                        // Favorite and custom entries create their group rows without a group
                        // connection, so the rows keep the default text and image.
                        case ConnectionType.Favorite:
                            CreateGroup(SessionsRoot, conn.GroupMain, null);
                            break;

                        case ConnectionType.Custom:
                            CreateGroup(SessionsRoot, conn.GroupMain, null);
                            break;

                        default:
                            // Only container entries decorate their group row, because AsGroup
                            // returns null for every other type.
                            var root = GetGroupRoot(conn);


                            CreateGroup(root, conn.GroupMain, AsGroup(conn));
                            break;
                    }
                }
            }

            // Array.Reverse works in place, so the caller's array is reordered too; rows appended
            // after this point follow the reversed order.
            if (OptionManager.Options.ShowTreeViewGroupLast)
                Array.Reverse(connections);

            // Each connection goes under its group row, which is created on demand when the
            // prebuild above was skipped.
            foreach (var connection in connections)
            {
                switch (connection.ConnectionType)
                {
                    case ConnectionType.Favorite:
                        LoadConnectionInTreeNode(SessionsRoot, TreeIter.Zero, connection);
                        continue;

                    case ConnectionType.Custom:
                        LoadConnectionInTreeNode(SessionsRoot, TreeIter.Zero, connection);
                        continue;
                }


                LogManager.LogDebug(
                    connection.ConnectionType == ConnectionType.Container
                        ? $"Loading Group {connection.Name} [{connection.ID}]"
                        : $"Loading Connection {connection.Name} [{connection.ID}]", DebugLevel.Tree);

                var root = GetGroupRoot(connection);

                LoadConnectionInTreeNode(root, TreeIter.Zero, connection);
            }

            // The root is expanded only when no saved state could be restored.
            if (ViewMode != ViewMode.Favorites && !ConnectionTreeStateHelper.LoadState())
            {
                ExpandRoot();
            }

            // Reselects the previously selected connection if it is still in the tree; otherwise
            // the first top-level row is selected.
            if (current != null)
            {
                ExpandToSelectedEntry(current);
            }
            else
            {
                ExpandRoot();
            }

            // From here on, reloads save the expansion state before clearing.
            if (!firstLoadDone)
            {
                firstLoadDone = true;
            }
        }

        public void LoadTreeState()
        {
            ConnectionTreeStateHelper.LoadState();
        }

        public void SaveTreeState()
        {
            ConnectionTreeStateHelper.SaveState();
        }

        /// <summary>
        /// With extendSelection the existing selection is kept and the match is added to it.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            ExpandToSelectedEntry(connection, extendSelection);
        }

        public void SelectConnection(Connection connection)
        {
            SelectConnection(connection, false);
        }

        public void SelectConnections(Connection[] connections)
        {
        }

        /// <summary>
        /// Group rows are matched in ExpandToSelectedEntry through their StringTag lookup, so the
        /// group connection's ID selects the group row.
        /// </summary>
        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            var groupConnection = FindConnectionGroup(groupName, false);

            SelectConnection(groupConnection);
        }

        public ITreeListNode[] CurrentSelectedNodes { get; }

        public ITreeList TreeView { get; }

        public Connection[] GetGroupConnections(ITreeListNode nodeParam, bool includeConnectionGroup)
        {
            return new Connection[] { };
        }

        /// <summary>
        /// Shows the connected icon on the row only when it still holds the same connection, opened
        /// embedded, from the current data source.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!GetConnectionIter(id, groupName, remoteAppName, out var iter))
            {
                return;
            }

            var connection = ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;

            // connection?.ID makes a null tag fail the first test, so the later member accesses
            // never see null.
            if (connection?.ID == id && connection.IsRemoteApp(remoteAppName) && groupName == connection.GroupMain && OpenedConnectionManager.IsOpenedEmbedded(connection) && connection.DataSourceID == ConnectionService.DataSource.ID)
            {
                ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
            }
        }

        /// <summary>
        /// Restores the normal icon that the image manager picks for the connection.
        /// </summary>
        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!GetConnectionIter(id, groupName, remoteAppName, out var iter))
            {
                return;
            }

            if (!(ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection connection))
            {
                return;
            }

            var pixBuf = ImageManager.GetSmallImage(ImageManager.GetImageIndex(connection)).ToPixbuf();

            ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, pixBuf);
        }

        /// <summary>
        /// An image index of -1 (none found) falls back to index 0.
        /// </summary>
        private static Pixbuf GetGroupImage(Connection connectionGroup)
        {
            var imageIndex = ImageManager.GetImageIndex(connectionGroup);

            if (imageIndex == -1)
            {
                imageIndex = 0;
            }

            return ImageManager.GetSmallImage(imageIndex).ToPixbuf();
        }

        /// <summary>
        /// Appends a top-level row with no image, its own text as a StringTag and visible set to
        /// true.
        /// </summary>
        private TreeIter AddNode(string text)
        {
            return ConnectionStore.AppendValues(null, text, new StringTag(text), true);
        }

        /// <summary>
        /// Returns the connection only when it is a container, else null, so callers only decorate
        /// group rows from real group connections.
        /// </summary>
        private Connection AsGroup(Connection connection)
        {
            return connection != null && connection.ConnectionType == ConnectionType.Container
                ? connection
                : null;
        }

        /// <summary>
        /// Does nothing for TreeIter.Zero or a null group. Otherwise it sets the group icon and
        /// shows GroupNameFormatted when that differs from GroupMain.
        /// </summary>
        private void AssignGroupValues(TreeIter treeNode, Connection connectionGroup)
        {
            if (treeNode.Equals(TreeIter.Zero) || connectionGroup == null)
            {
                return;
            }

            var connectionStore = ConnectionStore;
            var groupImage = GetGroupImage(connectionGroup);
            connectionStore.SetValue(treeNode, CONN_TREE_COLUMN_IMAGE, groupImage);

            if (connectionGroup.GroupMain != connectionGroup.GroupNameFormatted)
            {
                connectionStore.SetValue(treeNode, CONN_TREE_COLUMN_NAME, connectionGroup.GroupNameFormatted);
            }
        }

        /// <summary>
        /// The selection handler is detached while the store is cleared, so removing rows does not
        /// fire OnSelectionChange. The group cache is cleared with it, since its iters refer to
        /// removed rows.
        /// </summary>
        private void ClearConnectionTree()
        {
            Selection.Changed -= OnTreeSelectionChanged;
            ConnectionStore?.Clear();
            groupNodes.Clear();
            Selection.Changed += OnTreeSelectionChanged;
        }

        /// <summary>
        /// Empty group names create nothing; the returned group row is discarded.
        /// </summary>
        private void CreateGroup(TreeIter root, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            FindTreeNodeGroup(root, groupName, connectionGroup);
        }

        /// <summary>
        /// Expands the root only when it has children, then selects it.
        /// </summary>
        private void ExpandRoot()
        {
            var path = ConnectionStore.GetPath(SessionsRoot);

            if (ConnectionStore.IterHasChild(SessionsRoot))
            {
                ExpandRow(path, false);
            }

            Selection.SelectPath(path);
        }

        /// <summary>
        /// Searches the filter model, so only visible rows can match, and stops at the first row
        /// whose resolved connection has the entry's ID.
        /// </summary>
        private void ExpandToSelectedEntry(Connection selectedEntry, bool extendSelection = false)
        {
            if (!extendSelection)
            {
                Selection.UnselectAll();
            }

            // Falls back to the first top-level row when the entry is null or not found.
            var path = new TreePath("0");

            if (selectedEntry != null)
            {
                Model?.Foreach((model, treePath, iter) =>
                {
                    var tag = model.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    Connection conn;
                    if (tag is Connection tagConnection)
                    {
                        conn = tagConnection;
                    }
                    else if (tag is StringTag groupTag)
                    {
                        conn = FindConnectionGroup(groupTag.Value, false);
                    }
                    else
                    {
                        conn = null;
                    }

                    // Rows that resolve to no connection compare as Guid.Empty against the entry's
                    // ID.
                    if ((conn?.ID ?? Guid.Empty) != selectedEntry.ID)
                    {
                        return false;
                    }

                    // Copied because the path given to a Foreach callback is only valid during
                    // that callback.
                    path = treePath.Copy();

                    return true;
                });
            }

            ExpandToPath(path);

            Selection.SelectPath(path);
        }

        /// <summary>
        /// In the Encryption view mode, groups come from the private vault's manager; in every
        /// other mode they come from the main connection manager.
        /// </summary>
        private Connection FindConnectionGroup(string currentGroup, bool allowNull = true)
        {
            if (UIService.ViewMode == ViewMode.Encryption)
            {
                return PrivateConnectionManager.FindConnectionGroup(currentGroup, allowNull);
            }
            else
            {
                return ConnectionManager.FindConnectionGroup(currentGroup, allowNull);
            }
        }

        /// <summary>
        /// Returns the row for a backslash path, creating missing levels one by one. An empty name
        /// becomes "(Default)", and the group's image and text are applied only to the final row.
        /// </summary>
        private TreeIter FindTreeNodeGroup(TreeIter treeNode, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                groupName = "(Default)";
            }

            // "Servers\Web\" becomes "Servers\Web" and splits into the segments "Servers" and
            // "Web".
            groupName = groupName.TrimEnd('\\');

            var existingTreeNode = GetGroupsDictionary(treeNode);

            if (existingTreeNode.ContainsKey(groupName))
            {
                return existingTreeNode[groupName];
            }

            var splitGroups = groupName.Split('\\');

            var currentGroup = string.Empty;

            // Builds the cumulative path "Servers", then "Servers\Web", so each level is looked up
            // by its full path but displayed by its own segment.
            foreach (var catName in splitGroups)
            {
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    currentGroup += "\\" + catName;
                }
                else
                {
                    currentGroup = catName;
                }

                treeNode = FindTreeNodeSubGroup(treeNode, currentGroup, catName);
            }

            // Only the deepest row is decorated; intermediate rows keep the images
            // FindTreeNodeSubGroup gave them.
            if (connectionGroup != null && !treeNode.Equals(TreeIter.Zero))
            {
                AssignGroupValues(treeNode, connectionGroup);
            }

            return treeNode;
        }

        /// <summary>
        /// Finds or appends one group level under root: first in the cache, then by scanning root's
        /// children for a StringTag with the same full path, else it appends a new row and caches
        /// it.
        /// </summary>
        private TreeIter FindTreeNodeSubGroup(TreeIter root, string groupName, string text)
        {
            var gn = groupName;

            var existingTreeNode = GetGroupsDictionary(root);

            if (existingTreeNode.ContainsKey(gn))
            {
                return existingTreeNode[gn];
            }

            var connectionStore = ConnectionStore;

            var child = default(TreeIter);

            // The scan catches group rows that exist in the store but are missing from the cache.
            if (connectionStore.IterChildren(out child, root))
            {
                do
                {
                    var value = connectionStore.GetValue(child, CONN_TREE_COLUMN_TAG);

                    if (value != null)
                    {
                        if (value is StringTag strTag && strTag.Value == groupName)
                        {
                            return child;
                        }
                    }
                } while (connectionStore.IterNext(ref child));
            }

            // Groups directly under the sessions root get image 0; deeper groups use their group
            // connection's image.
            var pix = ImageManager.GetSmallImage(0).ToPixbuf();

            if (!root.Equals(SessionsRoot))
            {
                pix = GetGroupImage(FindConnectionGroup(groupName));
            }

            // The row shows only the last segment but is tagged with the full path.
            var node = connectionStore.AppendValues(root, pix, text, new StringTag(groupName), true);

            // Adds the new row to the cache under its full path.
            if (!existingTreeNode.ContainsKey(groupName))
            {
                existingTreeNode.Add(gn, node);
            }

            return node;
        }

        /// <summary>
        /// When no row is under the pointer, falls back to the current selection.
        /// </summary>
        private Connection GetConnection(int cursorX, int cursorY)
        {
            if (!GetPathAtPos(cursorX, cursorY, out var path))
            {
                return CurrentConnection;
            }

            return GetConnection(path);
        }

        /// <summary>
        /// Takes a filter path; returns null for the root and for rows with neither a Connection
        /// nor a StringTag, and resolves group rows to their group connection.
        /// </summary>
        private Connection GetConnection(TreePath path)
        {
            var filter = Model as TreeModelFilter;
            if (filter == null || !filter.GetIter(out var item, path))
            {
                return null;
            }

            if (filter.ConvertIterToChildIter(item).Equals(SessionsRoot))
            {
                return null;
            }

            var conn = filter.GetValue(item, CONN_TREE_COLUMN_TAG) as Connection;
            if (conn != null)
            {
                return conn;
            }

            var str = filter.GetValue(item, CONN_TREE_COLUMN_TAG) as StringTag;
            if (str == null)
            {
                return null;
            }

            return FindConnectionGroup(str.Value, false);
        }

        /// <summary>
        /// Walks the whole store, hidden rows included, and stops at the first Connection row
        /// matching ID, group and remote app.
        /// </summary>
        private bool GetConnectionIter(Guid id, string groupName, string remoteAppName, out TreeIter iter)
        {
            var connectionIter = TreeIter.Zero;

            ConnectionStore.Foreach((treeModel, path, treeIter) =>
            {
                if (!(treeModel.GetValue(treeIter, CONN_TREE_COLUMN_TAG) is Connection connection))
                {
                    return false;
                }

                if (connection.ID == id && connection.GroupMain == groupName && connection.IsRemoteApp(remoteAppName))
                {
                    connectionIter = treeIter;
                    return true;
                }

                return false;
            });

            iter = connectionIter;

            // TreeIter.Zero means no match, so the result is false when nothing was found.
            return !connectionIter.Equals(TreeIter.Zero);
        }

        /// <summary>
        /// Collects, depth first, a group's own connection (when the tag is a StringTag) followed
        /// by every connection below it. A virtual group connection stands in when no real one
        /// exists.
        /// </summary>
        private Connection[] GetGroupConnections(ITreeModel model, TreeIter nodeParam, bool includeConnectionGroup)
        {
            var objs = new List<Connection>();

            if (includeConnectionGroup && model.GetValue(nodeParam, CONN_TREE_COLUMN_TAG) is StringTag str)
            {
                var connectionGroup = FindConnectionGroup(str.Value);

                if (connectionGroup != null)
                {
                    objs.Add(connectionGroup);
                }
                else
                {
                    objs.Add(ViewMode == ViewMode.Encryption
                        ? ConnectionManager.CreateVirtualGroupConnection(str.Value)
                        : ConnectionManager.GetVirtualGroupConnection(str.Value));
                }
            }

            if (model.IterHasChild(nodeParam))
            {
                var childCount = model.IterNChildren(nodeParam);

                for (var i = 0; i < childCount; i++)
                {
                    var child = default(TreeIter);

                    if (!model.IterNthChild(out child, nodeParam, i))
                    {
                        break;
                    }

                    // Non-connection rows are recursed into as subgroups; connection rows are
                    // added without descending, so their sub-connection rows are not collected.
                    if (!(model.GetValue(child, CONN_TREE_COLUMN_TAG) is Connection connection))
                    {
                        var cons = GetGroupConnections(model, child, includeConnectionGroup);

                        if (cons.Length != 0)
                        {
                            objs.AddRange(cons);
                        }
                    }
                    else
                    {
                        objs.Add(connection);
                    }
                }
            }

            return objs.ToArray();
        }

        /// <summary>
        /// Returns, creating it on first use, the dictionary for the row's parent, or for the row
        /// itself when it is top-level; see groupNodes for how paths end up in each.
        /// </summary>
        private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeNode)
        {
            var target = treeNode;

            if (ConnectionStore.IterParent(out var parent, target))
            {
                target = parent;
            }

            if (!groupNodes.ContainsKey(target))
            {
                groupNodes.Add(target, new Dictionary<string, TreeIter>());
            }

            return groupNodes[target];
        }

        private TreeIter GetGroupRoot(Connection connection)
        {
            return SessionsRoot;
        }

        /// <summary>
        /// Picks the root label: the data source name when the root connection has the default or
        /// an empty name, else that name. View modes and filter state then adjust the label.
        /// </summary>
        private string GetRootText()
        {
            string name;
            try
            {
                var rootName = RootConnectionManager.RootConnection.Name;
                var rootText = UIResources.gbSessionList;
                // The default-name test ignores case.
                if (rootName.ToUpper() == RootConnectionManager.DEFAULT_ROOT_NAME.ToUpper() || rootName == string.Empty)
                {
                    rootText = ConnectionManager.DataSource.Name;
                }
                else
                {
                    rootText = rootName;
                }

                switch (ViewMode)
                {
                    // The Favorites view always shows its fixed label, with no filter suffixes.
                    case ViewMode.Favorites:
                        return UIResources.lblFavorites;

                    case ViewMode.Encryption:
                        rootText = UIResources.mnuPrivateVault;
                        break;
                }

                // Suffixes stack: a filtered favorites-only tree shows the root text, the filtered
                // marker, then the favorites-only marker.
                if (IsFiltered)
                {
                    rootText = $"{rootText} {UIResources.lblFilteredWithParenthesis}";
                }

                if (IsFavorites)
                {
                    rootText = $"{rootText} - {UIResources.lblFavoritesOnly}";
                }

                return rootText;
            }
            catch (RootException)
            {
                name = UIResources.lblNotConnected;
            }

            return name;
        }

        private bool Include(Connection connection)
        {
            return true;
        }

        /// <summary>
        /// With parent set to TreeIter.Zero, the connection is placed under its group row (or the
        /// root). Otherwise it is appended directly under the parent connection's row, which is how
        /// sub-connections nest.
        /// </summary>
        private void LoadConnectionInTreeNode(TreeIter root, TreeIter parent, Connection connection)
        {
            var connectionStore = ConnectionStore;

            if (!Include(connection) && parent.Equals(TreeIter.Zero))
            {
                LogManager.LogDebug("Excluded connection: parent = null && IsExcluded", DebugLevel.Debug);
                return;
            }

            // Product connections are skipped, along with all their children.
            if (connection.ConnectionType == ConnectionType.Product)
            {
                return;
            }

            TreeIter parentNode;

            // Top-level calls resolve or create the group row first, so a container only ensures
            // and decorates its group row before returning.
            if (parent.Equals(TreeIter.Zero))
            {
                var newParent = root;
                if (!string.IsNullOrEmpty(connection.GroupMain))
                {
                    newParent = FindTreeNodeGroup(root, connection.GroupMain, AsGroup(connection));
                }

                if (connection.ConnectionType == ConnectionType.Container)
                {
                    return;
                }

                parentNode = connectionStore.AppendValues(newParent, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
            }
            else
            {
                // Containers among sub-connections produce no row.
                if (connection.ConnectionType == ConnectionType.Container)
                {
                    return;
                }

                parentNode = connectionStore.AppendValues(parent, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
            }

            // Rows of connections already opened embedded start with the connected icon.
            if (OpenedConnectionManager.IsOpenedEmbedded(connection))
            {
                SetNodeConnected(parentNode);
            }

            // Sub-connections are added recursively only when the option is on, each under its
            // parent's new row.
            if (OptionManager.Options.LoadSubConnectionInTreeView)
            {
                foreach (var child in connection.Children)
                {
                    LoadConnectionInTreeNode(root, parentNode, child);
                }
            }
        }

        /// <summary>
        /// ConnectBefore runs this ahead of the TreeView's own button handling.
        /// </summary>
        [GLib.ConnectBefore()]
        private void OnButtonPressed(object sender, ButtonPressEventArgs arg)
        {
            var button = arg.Event;

            // Only the single-press event of button 3 counts; the double-press events GTK also
            // sends are ignored.
            if (button.Type == EventType.ButtonPress && // Single click
                button.Button == 3) // Mouse Right
            {
                // BeginInvoke starts the callback without waiting for it to finish.
                OnRightClick?.BeginInvoke(this, ar => OnRightClick.EndInvoke(ar), null);
            }
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            OnDoubleClick?.Invoke(this);
        }

        /// <summary>
        /// The callback fires only when zero or one row is selected, so growing a multi-selection
        /// does not raise it.
        /// </summary>
        private void OnTreeSelectionChanged(object sender, EventArgs args)
        {
            if (Selection.CountSelectedRows() > 1)
            {
                return;
            }

            OnSelectionChange?.Invoke(this);
        }

        /// <summary>
        /// Does nothing when there is no backing store.
        /// </summary>
        private void SetNodeConnected(TreeIter node)
        {
            ConnectionStore?.SetValue(node, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
        }


        /// <summary>
        /// Both explicit interface members forward straight to the TreeView's own collapse and
        /// expand methods.
        /// </summary>
        void ITreeConnectionSource.CollapseAll()
        {
            base.CollapseAll();
        }

        void ITreeConnectionSource.ExpandAll()
        {
            base.ExpandAll();
        }
    }
}
