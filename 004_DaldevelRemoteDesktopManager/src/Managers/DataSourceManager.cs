using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceManager
    {
        public static IConnectionDataSource DataSource => DataSourceService.DataSource;

        /// <summary>
        /// The settings the current data source keeps for all its users.
        /// </summary>
        public static Business.DataSourceSettings DataSourceSettings => DataSourceService.DataSourceSettings;

        /// <summary>
        /// The user's own settings in the current data source.
        /// </summary>
        public static Business.DataSourceUserSettings UserSettings => DataSourceService.UserSettings;

        public static void SaveUserSettings()
        {
            DataSourceService.SaveUserSettings();
        }
    }
}
