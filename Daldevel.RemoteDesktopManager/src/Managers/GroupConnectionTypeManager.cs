using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The folder entries (ConnectionType.Group): what they hold for the entries inside them.
    /// </summary>
    public static class GroupConnectionTypeManager
    {
        private static readonly BaseGroupConnectionTypeDescriptor[] descriptors =
        {
            new GroupFolderConnectionTypeDescriptor(),
            new GroupDomainConnectionTypeDescriptor(),
            new GroupDatabaseConnectionTypeDescriptor()
        };

        /// <summary>
        /// The kinds of folder, the plain folder first.
        /// </summary>
        public static BaseGroupConnectionTypeDescriptor[] Descriptors => (BaseGroupConnectionTypeDescriptor[])descriptors.Clone();

        /// <summary>
        /// Stores a folder that exists only as a path (a virtual group, see
        /// ConnectionService.GetVirtualGroupConnection) as an entry of its own, so that what is
        /// kept against it has an entry to belong to.
        /// </summary>
        public static void EnsureNonVirtualGroup(Connection connection)
        {
            if (connection?.ConnectionType == ConnectionType.Container && ConnectionService.FindConnection(connection.ID.ToString()) == null)
            {
                ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.MainDataSource, true);
            }
        }

        /// <summary>
        /// The kind of the folder entry (a plain folder when its sub-type names no kind); null
        /// for an entry that is no folder.
        /// </summary>
        public static BaseGroupConnectionTypeDescriptor Find(Connection connection)
        {
            if (connection == null || (connection.ConnectionType != ConnectionType.Group && connection.ConnectionType != ConnectionType.Container))
            {
                return null;
            }

            return descriptors.FirstOrDefault(d => d.IsOfType(connection)) ?? descriptors[0];
        }

        /// <summary>
        /// The folder entries above the entry, from the root folder down to the nearest one; a
        /// folder with no entry of its own gives null at its place. A folder's own entry is not
        /// among its inherited groups.
        /// </summary>
        public static Connection[] GetInheritedGroups(Connection connection)
        {
            if (connection == null)
            {
                return new Connection[0];
            }

            var isFolder = connection.ConnectionType == ConnectionType.Group || connection.ConnectionType == ConnectionType.Container;
            var path = isFolder ? connection.ParentGroupName : connection.GroupMain;
            if (string.IsNullOrEmpty(path))
            {
                return new Connection[0];
            }

            var parts = path.Split('\\');
            var groups = new List<Connection>();
            for (var i = 0; i < parts.Length; i++)
            {
                var folder = string.Join("\\", parts, 0, i + 1);
                groups.Add(ConnectionService.Connections.FirstOrDefault(c => (c.ConnectionType == ConnectionType.Group || c.ConnectionType == ConnectionType.Container)
                    && string.Equals(c.GroupMain, folder, StringComparison.OrdinalIgnoreCase)));
            }

            return groups.ToArray();
        }

        /// <summary>
        /// The password a folder entry keeps for the entries inside it; empty for a null entry.
        /// Folders keep it where ConnectionTypeDescriptor keeps it by default.
        /// </summary>
        public static string GetHostPassword(Connection connection)
        {
            return connection?.Password ?? string.Empty;
        }

        /// <summary>
        /// The number of folders that entries name without a folder entry of their own.
        /// </summary>
        public static int VirtualGroupCount
        {
            get
            {
                var connections = ConnectionService.Connections;
                var folders = new HashSet<string>(connections.Where(c => c.ConnectionType == ConnectionType.Group || c.ConnectionType == ConnectionType.Container).Select(c => c.GroupMain), StringComparer.OrdinalIgnoreCase);
                var named = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var connection in connections)
                {
                    var path = connection.ConnectionType == ConnectionType.Group || connection.ConnectionType == ConnectionType.Container ? connection.ParentGroupName : connection.GroupMain;
                    var parts = (path ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < parts.Length; i++)
                    {
                        named.Add(string.Join("\\", parts, 0, i + 1));
                    }
                }

                return named.Count(n => !folders.Contains(n));
            }
        }
    }
}
