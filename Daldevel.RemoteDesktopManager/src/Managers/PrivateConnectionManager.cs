using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The entries of the user's private vault, the one that the current data source offers.
    /// </summary>
    public static class PrivateConnectionManager
    {
        /// <summary>
        /// The private vault's entries; none where there is no private vault.
        /// </summary>
        public static Connection[] Connections => DataSourceService.PrivateDataSource?.GetConnections() ?? new Connection[0];

        public static bool IsSupported => DataSourceService.PrivateDataSource != null;

        /// <summary>
        /// The entries of the private vault (see PrivateConnectionService.ConnectionsCache).
        /// </summary>
        public static Connection[] ConnectionsCache => PrivateConnectionService.ConnectionsCache;

        /// <summary>
        /// Whether the private vault is the data source shown.
        /// </summary>
        public static bool IsCurrent => PrivateConnectionService.IsCurrent;

        /// <summary>
        /// The personal folder entry of that path, as ConnectionManager.FindConnectionGroup finds
        /// the vault's; unless allowNull, a virtual one where the path has no entry.
        /// </summary>
        public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            var group = Connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Container && string.Equals(c.GroupMain, groupName, StringComparison.OrdinalIgnoreCase));
            return group != null || allowNull ? group : ConnectionService.GetVirtualGroupConnection(groupName);
        }
    }
}
