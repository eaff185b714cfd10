using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entries of the user's private vault (DataSourceService.PrivateDataSource), kept apart
    /// from the shared data source.
    /// </summary>
    public static class PrivateConnectionService
    {
        /// <summary>
        /// The entries of the private vault; none when the data source offers no private vault.
        /// Each is marked as private.
        /// </summary>
        public static Connection[] Connections
        {
            get
            {
                var connections = DataSourceService.PrivateDataSource?.GetConnections() ?? new Connection[0];
                foreach (var connection in connections)
                {
                    connection.IsPrivate = true;
                }

                return connections;
            }
        }

        /// <summary>
        /// The private entries as the private vault last gave them (see Connections).
        /// </summary>
        public static Connection[] ConnectionsCache => Connections;

        /// <summary>
        /// The private entries that can give credentials: credential entries and data entries
        /// that hold an account (credential, web, generic).
        /// </summary>
        public static Connection[] CredentialsAndCredentialDataEntries =>
            Connections.Where(c => c.ConnectionType == ConnectionType.Credential
                || (c.ConnectionType == ConnectionType.DataEntry
                    && (c.DataEntry.HasType(DataEntryConnectionType.Credential) || c.DataEntry.HasType(DataEntryConnectionType.Web) || c.DataEntry.HasType(DataEntryConnectionType.Generic)))).ToArray();

        /// <summary>
        /// Whether the private vault is the one being shown.
        /// </summary>
        public static bool IsCurrent => DataSourceService.PrivateDataSource != null && UIService.ViewMode == ViewMode.Personal;

        /// <summary>
        /// Whether the current data source has a private vault.
        /// </summary>
        public static bool IsSupported => DataSourceService.PrivateDataSource != null;

        /// <summary>
        /// The private entry with this ID; null for an empty, malformed or unknown ID.
        /// </summary>
        public static Connection FindConnection(string connectionId)
        {
            if (string.IsNullOrEmpty(connectionId) || !Guid.TryParse(connectionId, out var id))
            {
                return null;
            }

            return Connections.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// The ID of the first private entry with this name (without case); the empty Guid when
        /// none has it.
        /// </summary>
        public static string FindConnectionIDByName(string name)
        {
            var connection = string.IsNullOrEmpty(name) ? null : Connections.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            return (connection?.ID ?? Guid.Empty).ToString();
        }

        /// <summary>
        /// The private entries in the folder or below it; every private entry for an empty
        /// folder.
        /// </summary>
        public static Connection[] FindConnectionsInGroup(string groupName)
        {
            var connections = Connections;
            if (string.IsNullOrEmpty(groupName))
            {
                return connections;
            }

            return connections.Where(c => string.Equals(c.GroupMain, groupName, StringComparison.OrdinalIgnoreCase)
                || c.GroupMain.StartsWith(groupName + "\\", StringComparison.OrdinalIgnoreCase)).ToArray();
        }
    }
}
