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

        public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            return null;
        }
    }
}
