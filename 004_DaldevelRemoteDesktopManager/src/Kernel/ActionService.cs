namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Actions of the main window that the core triggers (e.g. a notification selecting its
    /// entry).
    /// </summary>
    public static class ActionService
    {
        /// <summary>
        /// Selects the entry with this ID (of the current data source or of the private vault) in
        /// the main window's tree; false when there is no such entry or no main window.
        /// </summary>
        public static bool SelectConnection(string connectionId)
        {
            var connection = ConnectionService.FindConnection(connectionId) ?? PrivateConnectionService.FindConnection(connectionId);
            var tree = UIService.FrmMain?.TreeSource;
            if (connection == null || tree == null)
            {
                return false;
            }

            tree.SelectConnection(connection);
            return true;
        }
    }
}
