using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entries of the current data source: loaded once, cached, found by group and saved.
    /// </summary>
    public static partial class ConnectionService
    {
        private static readonly Dictionary<string, Connection> virtualGroups = new Dictionary<string, Connection>(StringComparer.OrdinalIgnoreCase);

        private static Connection[] connections = new Connection[0];

        public static Connection[] Connections => connections;

        /// <summary>
        /// The entries as last loaded from the data source (RefreshConnections), without asking
        /// it again.
        /// </summary>
        public static Connection[] ConnectionsCache => connections;

        /// <summary>
        /// The entries that other entries may take their credentials from: the credential entries,
        /// and the data entries that hold a login (credential, web or generic data).
        /// </summary>
        public static Connection[] CredentialsAndCredentialDataEntries =>
            connections.Where(c => c.ConnectionType == ConnectionType.Credential
                || (c.ConnectionType == ConnectionType.DataEntry
                    && (c.DataEntry.HasType(DataEntryConnectionType.Credential) || c.DataEntry.HasType(DataEntryConnectionType.Web) || c.DataEntry.HasType(DataEntryConnectionType.Generic)))).ToArray();

        public static BaseConnectionDataSource DataSource => DataSourceService.DataSource;

        /// <summary>
        /// The settings of the current data source.
        /// </summary>
        public static DataSourceSettings DataSourceSettings => DataSourceService.DataSourceSettings;

        /// <summary>
        /// Whether the entries of the current data source can be used: there is one, and it was
        /// not marked as not ready (its entries failed to load); another data source is ready
        /// again.
        /// </summary>
        public static bool IsReady
        {
            get { return DataSource != null && !ReferenceEquals(DataSource, notReadyDataSource); }
            set { notReadyDataSource = value ? null : DataSource; }
        }

        private static object notReadyDataSource;

        /// <summary>
        /// A new entry of the type. With createInstance it starts as a new entry of that type
        /// does (with the type's default host); without, it is bare (e.g. a credential made only
        /// to resolve a link).
        /// </summary>
        public static Connection CreateConnectionInstance(ConnectionType connectionType, bool createInstance = true)
        {
            var connection = new Connection { ConnectionType = connectionType };
            if (createInstance)
            {
                var descriptor = ConnectionTypeService.Find(connectionType);
                if (!string.IsNullOrEmpty(descriptor?.DefaultHost))
                {
                    connection.Host = descriptor.DefaultHost;
                }
            }

            return connection;
        }

        /// <summary>
        /// The domain the entry signs in with, as its type keeps it; resolving is handed to the
        /// type descriptor (see ConnectionTypeManager.GetHostPassword).
        /// </summary>
        public static string ExtractDomain(Connection connection, bool resolving)
        {
            return connection == null ? string.Empty : ConnectionTypeService.GetHostDomain(connection, resolving);
        }

        /// <summary>
        /// The password the entry signs in with, as its type keeps it; resolving is handed to the
        /// type descriptor.
        /// </summary>
        public static string ExtractPassword(Connection connection, bool resolving)
        {
            return connection == null ? string.Empty : ConnectionTypeService.GetHostPassword(connection, resolving);
        }

        /// <summary>
        /// The user name the entry signs in with, as its type keeps it.
        /// </summary>
        public static string ExtractUserName(Connection connection, bool resolving)
        {
            return connection == null ? string.Empty : ConnectionTypeService.GetHostUserName(connection, resolving);
        }

        /// <summary>
        /// The entry above this one (see FindParent).
        /// </summary>
        public static Connection FindConnectionParent(Connection connection)
        {
            return FindParent(connection);
        }

        /// <summary>
        /// The entries in the folder or in the folders below it; every entry for an empty folder.
        /// </summary>
        public static Connection[] FindConnectionsInGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return connections.ToArray();
            }

            return connections.Where(c => string.Equals(c.GroupMain, groupName, StringComparison.OrdinalIgnoreCase)
                || c.GroupMain.StartsWith(groupName + "\\", StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// A group entry that stands for a folder that has no entry of its own.
        /// </summary>
        public static Connection CreateVirtualGroupConnection(string groupName)
        {
            groupName = groupName ?? string.Empty;
            var index = groupName.LastIndexOf('\\');
            return new Connection
            {
                ConnectionType = ConnectionType.Container,
                Group = groupName,
                Name = index < 0 ? groupName : groupName.Substring(index + 1)
            };
        }

        /// <summary>
        /// The entry of the current data source with this ID; null when there is none.
        /// </summary>
        public static Connection FindConnection(Guid connectionId)
        {
            return connections.FirstOrDefault(c => c.ID == connectionId);
        }

        /// <summary>
        /// The entry of the current data source with this ID; null for an empty, malformed or
        /// unknown ID.
        /// </summary>
        public static Connection FindConnection(string connectionId)
        {
            if (string.IsNullOrEmpty(connectionId) || !Guid.TryParse(connectionId, out var id))
            {
                return null;
            }

            return connections.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// The folder entries (groups and folders made from a path) whose path is the given one;
        /// more than one when the path was given twice.
        /// </summary>
        public static Connection[] FindConnectionGroups(string groupName)
        {
            return connections.Where(c => IsFolder(c) && string.Equals(c.GroupMain, groupName ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            var group = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Container && string.Equals(c.GroupMain, groupName, StringComparison.OrdinalIgnoreCase));
            if (group != null || allowNull)
            {
                return group;
            }

            return GetVirtualGroupConnection(groupName);
        }

        /// <summary>
        /// The entry above this one: the entry a sub-entry belongs to, else the folder entry that
        /// holds it; null at the root, or when its folder has no entry of its own.
        /// </summary>
        public static Connection FindParent(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.Parent != null)
            {
                return connection.Parent;
            }

            var folder = IsFolder(connection) ? connection.ParentGroupName : connection.GroupMain;
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }

            return connections.FirstOrDefault(c => c != connection && IsFolder(c) && string.Equals(c.GroupMain, folder, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The same virtual group entry each time for one folder.
        /// </summary>
        public static Connection GetVirtualGroupConnection(string groupName)
        {
            groupName = groupName ?? string.Empty;
            lock (virtualGroups)
            {
                if (!virtualGroups.TryGetValue(groupName, out var group))
                {
                    group = CreateVirtualGroupConnection(groupName);
                    virtualGroups.Add(groupName, group);
                }

                return group;
            }
        }

        /// <summary>
        /// A working copy of the entry, ready to be opened; the stored entry is not changed. In
        /// order: the credentials it takes from elsewhere (CredentialConnectionID: a credential
        /// entry, its parent, a password list, ...), resolved by CredentialTypeManager with
        /// credentialResolveMode into the copy's own fields (unless connectionInfoProcessed says
        /// the caller took them already), the current user's credential override (allowOverride,
        /// and not for a copy made for an override itself, forOverride), then its $VARIABLES$
        /// (processVariable). A step that fails is logged and the copy returned as far as it got,
        /// unless throwExceptions; a user who cancels a credential prompt
        /// (UserCancelConnectionException) always stops it. forTunnelOnTunnel is for a copy made
        /// for a tunnel opened through another tunnel. Null for a null entry.
        /// </summary>
        public static Connection Prepare(Connection connection, bool allowOverride = true, bool forOverride = false, bool forTunnelOnTunnel = false, bool processVariable = true, bool throwExceptions = false, bool connectionInfoProcessed = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.None)
        {
            if (connection == null)
            {
                return null;
            }

            var prepared = connection.Copy();
            try
            {
                if (!connectionInfoProcessed && !string.IsNullOrEmpty(prepared.CredentialConnectionID) && prepared.CredentialConnectionID != prepared.ID.ToString())
                {
                    CredentialTypeManager.PrepareCredentials(prepared, prepared.CredentialConnectionID, CredentialRepositoryDestination.ConnectionInformation, null, credentialResolveMode);
                }

                if (allowOverride && !forOverride)
                {
                    ConnectionOverrideService.ApplyOverride(prepared);
                }

                if (processVariable)
                {
                    prepared = VariableManager.ApplyVariables(false, false, prepared) ?? prepared;
                }
            }
            catch (Exception ex) when (!throwExceptions && !(ex is UserCancelConnectionException))
            {
                LogManager.LogError(ex);
            }

            return prepared;
        }

        private static bool IsFolder(Connection connection)
        {
            return connection.ConnectionType == ConnectionType.Group || connection.ConnectionType == ConnectionType.Container;
        }

        public static int ContactCount => CountOf(ConnectionType.Contact);

        public static int CredentialCount => CountOf(ConnectionType.Credential);

        public static int DataEntryCount => CountOf(ConnectionType.DataEntry);

        public static int DocumentCount => CountOf(ConnectionType.Document);

        /// <summary>
        /// The folder entries.
        /// </summary>
        public static int GroupCount => connections.Count(c => c.ConnectionType == ConnectionType.Group || c.ConnectionType == ConnectionType.Container);

        /// <summary>
        /// The entries and their sub-entries.
        /// </summary>
        public static int ItemCount => connections.Length + SubConnectionCount;

        /// <summary>
        /// The entries that open a session: all but folders, roots, data entries, credentials,
        /// documents, contacts and session tools.
        /// </summary>
        public static int SessionCount => connections.Count(c => !NonSessionTypes.Contains(c.ConnectionType));

        public static int SessionScriptToolCount => CountOf(ConnectionType.SessionTool);

        /// <summary>
        /// The entries held inside other entries.
        /// </summary>
        public static int SubConnectionCount => connections.Sum(c => c.Children.Count);

        private static readonly HashSet<ConnectionType> NonSessionTypes = new HashSet<ConnectionType>
        {
            ConnectionType.Group, ConnectionType.Container, ConnectionType.Root, ConnectionType.ConnectionRoot, ConnectionType.MetaSafeRoot, ConnectionType.RootCredentialGroup,
            ConnectionType.ProtectedGroup, ConnectionType.DataEntry, ConnectionType.Credential, ConnectionType.Document, ConnectionType.Contact, ConnectionType.SessionTool
        };

        private static int CountOf(ConnectionType connectionType)
        {
            return connections.Count(c => c.ConnectionType == connectionType);
        }
    }
}
