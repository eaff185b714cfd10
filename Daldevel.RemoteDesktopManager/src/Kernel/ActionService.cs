namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Actions of the main window that the core triggers (e.g. a notification selecting its
    /// entry).
    /// </summary>
    public static class ActionService
    {
        /// <summary>
        /// Opens the online service's page where an account is made.
        /// </summary>
        public static void CreateRDMOAccount()
        {
            Managers.TrackingManager.OpenUrl(Managers.OptionManager.Options.RDMOUrl, Managers.TrackingManager.CampaignRegistration);
        }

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

        /// <summary>
        /// Shows the online backup subscription of the user's account: whose it is and when it
        /// ends.
        /// </summary>
        public static void ViewBackupSubscription()
        {
            var expiration = BackupService.ExpirationDate;
            UIService.ShowMessage(expiration.HasValue
                ? string.Format(Properties.MsgResources.TheOnlineBackupSubscriptionOfXEndsOnY, Managers.OptionManager.Options.DaldevelAccountUsername, expiration.Value.ToLongDateString())
                : Properties.MsgResources.NoOnlineBackupSubscriptionWasFound);
        }
    }
}
