using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entries of the current data source: loaded once, cached, found by group and saved.
    /// </summary>
    public static class ConnectionService
    {
        private static readonly Dictionary<string, Connection> virtualGroups = new Dictionary<string, Connection>(StringComparer.OrdinalIgnoreCase);

        private static Connection[] connections = new Connection[0];

        public static Connection[] Connections => connections;

        public static IConnectionDataSource DataSource => DataSourceService.DataSource;

        public static bool IsReady => DataSource != null;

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
        /// Reloads the entries from the data source; false when there is none.
        /// </summary>
        public static bool RefreshConnections()
        {
            var dataSource = DataSource;
            if (dataSource == null)
            {
                connections = new Connection[0];
                return false;
            }

            connections = dataSource.GetConnections() ?? new Connection[0];
            foreach (var connection in connections)
            {
                connection.DataSourceID = dataSource.ID;
            }

            return true;
        }

        /// <summary>
        /// Saves the entry in the data source and reloads the entries; false when the data source
        /// refused it.
        /// </summary>
        public static bool SaveConnection(IConnectionDataSource dataSource, Connection connection, Connection originalConnection = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Unknown, bool isBatch = false)
        {
            if (dataSource.SaveConnection(connection) == false)
            {
                return false;
            }

            if (!isBatch)
            {
                RefreshConnections();
            }

            return true;
        }
    }
}
