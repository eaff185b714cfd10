using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class OfflineManager
    {
        /// <summary>
        /// Whether the current data source works from its offline copy.
        /// </summary>
        public static bool IsOffline => DataSourceService.DataSource?.IsOffline == true;
    }
}
