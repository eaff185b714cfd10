using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class OfflineManager
    {
        /// <summary>
        /// Whether the current data source works from its offline copy.
        /// </summary>
        public static bool IsOffline => DataSourceService.DataSource?.IsOffline == true;

        /// <summary>
        /// Whether the data source may be opened offline now: it may go offline and has an
        /// offline copy. With informUser, the user is told when the copy is missing.
        /// </summary>
        public static bool OfflineModeAvailable(Business.DataSources.BaseConnectionDataSource dataSource, bool informUser)
        {
            if (!AllowOffline(dataSource, OfflineMode.OfflineMode))
            {
                return false;
            }

            if (OfflineFileSize(dataSource) > 0)
            {
                return true;
            }

            if (informUser)
            {
                UIService.ShowMessage(string.Format(Properties.MsgResources.TheDataSourceXHasNoOfflineCopy, dataSource.Name));
            }

            return false;
        }
    }
}
