using System;
using System.Linq;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The settings windows of the entries: which window and which type descriptor an entry is
    /// edited with, the types a new entry of each kind can have, and new entries made from them.
    /// </summary>
    public static class ConnectionEditorManager
    {
        /// <summary>
        /// The kind of item an entry type is.
        /// </summary>
        public static ItemTypeEnum GetItemType(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Group:
                case ConnectionType.Container:
                    return ItemTypeEnum.Group;
                case ConnectionType.DataEntry:
                    return ItemTypeEnum.DataEntry;
                case ConnectionType.Credential:
                case ConnectionType.CommandLineCredentials:
                    return ItemTypeEnum.CredentialEntry;
                default:
                    return ItemTypeEnum.Session;
            }
        }

        /// <summary>
        /// The types a new item of the kind can have, as the type pickers list them: the kinds of
        /// folder, the data entry types, the credential types (the plain user name and password
        /// first), or the session types that are not deprecated, by name.
        /// </summary>
        public static IConnectionTypeDescriptor[] GetDescriptors(ItemTypeEnum itemType)
        {
            switch (itemType)
            {
                case ItemTypeEnum.Group:
                    return GroupConnectionTypeManager.Descriptors;
                case ItemTypeEnum.DataEntry:
                    return DataEntryConnectionTypeManager.Descriptors.OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase).ToArray<IConnectionTypeDescriptor>();
                case ItemTypeEnum.CredentialEntry:
                case ItemTypeEnum.SessionDynamicCredential:
                    return CredentialTypeManager.Descriptors
                        .OrderBy(d => d.ConnectionType == CredentialResolverConnectionType.None ? 0 : 1)
                        .ThenBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
                        .ToArray<IConnectionTypeDescriptor>();
                default:
                    return ConnectionTypeManager.Descriptors
                        .Where(d => !d.IsDeprecated && GetItemType(d.ConnectionType) == ItemTypeEnum.Session && ConnectionDefinitionManager.IsSessionType(new Connection { ConnectionType = d.ConnectionType }, false))
                        .OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
                        .ToArray<IConnectionTypeDescriptor>();
            }
        }

        /// <summary>
        /// The descriptor the entry is edited with: its kind of folder, its (first) data entry
        /// type, its credential type, or its session type; null when its type has none.
        /// </summary>
        public static IConnectionTypeDescriptor GetDescriptor(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            switch (GetItemType(connection.ConnectionType))
            {
                case ItemTypeEnum.Group:
                    return GroupConnectionTypeManager.Find(connection);
                case ItemTypeEnum.DataEntry:
                    var info = connection.DataEntry?.ConnectionTypeInfos.FirstOrDefault();
                    return info == null ? null : DataEntryConnectionTypeManager.Find(info.DataEntryConnectionType, info.SubConnectionType);
                case ItemTypeEnum.CredentialEntry:
                    return CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
                default:
                    return ConnectionTypeManager.Find(connection);
            }
        }

        /// <summary>
        /// A new entry of the descriptor's type in the folder (the root when empty), with no name
        /// yet: the settings window asks for it.
        /// </summary>
        public static Connection CreateConnection(IConnectionTypeDescriptor descriptor, string group)
        {
            Connection connection;
            switch (descriptor)
            {
                case ConnectionTypeDescriptor session:
                    connection = ConnectionService.CreateConnectionInstance(session.ConnectionType);
                    connection.ConnectionSubType = session.SubType;
                    break;
                case BaseGroupConnectionTypeDescriptor folder:
                    connection = new Connection();
                    folder.Apply(connection);
                    break;
                case CredentialResolverConnectionTypeDescriptor credential:
                    connection = new Connection { ConnectionType = ConnectionType.Credential };
                    connection.Credentials.CredentialType = credential.ConnectionType;
                    connection.Credentials.ConnectionSubType = credential.SubType;
                    break;
                case DataEntryConnectionTypeDescriptor dataEntry:
                    connection = new Connection { ConnectionType = ConnectionType.DataEntry };
                    connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(dataEntry.ConnectionType, dataEntry.SubType));
                    break;
                default:
                    throw new ArgumentException("No entry can be made of this type.", nameof(descriptor));
            }

            connection.Name = string.Empty;
            connection.Group = group ?? string.Empty;
            return connection;
        }

        /// <summary>
        /// The settings window of the entry's kind: the folder, data entry or credential window,
        /// else the session window.
        /// </summary>
        public static BaseConnectionSettingsWindow GetEditor(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
        {
            switch (GetItemType(connection.ConnectionType))
            {
                case ItemTypeEnum.Group:
                    return new ConnectionGroupSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                case ItemTypeEnum.DataEntry:
                    return new ConnectionDataEntrySettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                case ItemTypeEnum.CredentialEntry:
                    return new ConnectionCredentialsSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                default:
                    return new ConnectionSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
            }
        }

        /// <summary>
        /// Edits the entry in its settings window, on a copy; the copy is saved (a sub-entry
        /// through its parent) when the window is accepted. A folder given another path takes the
        /// entries inside it along. False when the user cancelled or the data source refused it.
        /// </summary>
        public static bool Edit(Connection connection)
        {
            var copy = connection.Clone(true, true);
            var window = GetEditor(copy, GetDescriptor(connection), false);
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Accept)
                {
                    return false;
                }
            }
            finally
            {
                window.Destroy();
            }

            if (!Save(copy, connection))
            {
                return false;
            }

            var oldPath = connection.GroupMain;
            if (GetItemType(copy.ConnectionType) == ItemTypeEnum.Group && !string.IsNullOrEmpty(oldPath) && !string.Equals(oldPath, copy.GroupMain, StringComparison.OrdinalIgnoreCase))
            {
                ActionManager.RenameGroup(oldPath, copy.GroupMain, Guid.Empty);
            }

            return true;
        }

        /// <summary>
        /// Makes a new entry of the descriptor's type in the folder and edits it in its settings
        /// window; when accepted it is saved, as a sub-entry of the parent when one is given. The
        /// new entry, or null when the user cancelled or the data source refused it.
        /// </summary>
        public static Connection AddNew(IConnectionTypeDescriptor descriptor, string group, Connection parent = null)
        {
            var connection = CreateConnection(descriptor, parent != null ? parent.Group : group);
            if (parent != null)
            {
                connection.Parent = parent;
            }

            var window = GetEditor(connection, descriptor, true);
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Accept)
                {
                    return null;
                }
            }
            finally
            {
                window.Destroy();
            }

            return Save(connection, null) ? connection : null;
        }

        /// <summary>
        /// Saves the edited entry in the current data source, or in its personal vault while
        /// that is shown. A sub-entry is kept inside its parent: it takes the place of the
        /// original among the parent's sub-entries (or joins them), and the parent is saved.
        /// </summary>
        public static bool Save(Connection connection, Connection original)
        {
            var dataSource = PrivateConnectionService.IsCurrent ? DataSourceService.PrivateDataSource : ConnectionService.DataSource;
            if (dataSource == null)
            {
                return false;
            }

            var parent = connection.Parent;
            if (parent == null)
            {
                return ConnectionService.SaveConnection(dataSource, connection, original, ConnectionDataSourceDestination.MainDataSource);
            }

            var index = parent.Children.FindIndex(c => c.ID == connection.ID);
            if (index < 0)
            {
                parent.Children.Add(connection);
            }
            else
            {
                parent.Children[index] = connection;
            }

            return ConnectionService.SaveConnection(dataSource, parent, null, ConnectionDataSourceDestination.MainDataSource);
        }
    }
}
