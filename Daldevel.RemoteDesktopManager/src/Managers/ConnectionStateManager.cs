using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The states (in use, locked, ...) that the data source keeps for its entries.
    /// </summary>
    public static class ConnectionStateManager
    {
        /// <summary>
        /// The states of the current data source's entries, as last read by
        /// RefreshConnectionStates; none before.
        /// </summary>
        public static ConnectionStateInformation[] ConnectionStateInformations { get; private set; } = new ConnectionStateInformation[0];

        /// <summary>
        /// Reads the entries' states again from the current data source.
        /// </summary>
        public static void RefreshConnectionStates()
        {
            ConnectionStateInformations = ConnectionManager.DataSource?.State?.GetConnectionStates() ?? new ConnectionStateInformation[0];
        }
    }
}
