using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class OfflineManager
    {
        /// <summary>
        /// Puts the data source offline (its entries are then read from its local copy) when it
        /// may go offline; silent tells the user nothing. A data source that may not is left as
        /// it is.
        /// </summary>
        public static void GoOffline(BaseConnectionDataSource dataSource, bool silent)
        {
            if (dataSource == null || dataSource.IsOffline)
            {
                return;
            }

            if (!dataSource.SupportOfflineMode && !dataSource.IsCustomOffline)
            {
                return;
            }

            LogManager.LogDebug($"{dataSource.Name} goes offline.", DebugLevel.Datasource);
            dataSource.IsOffline = true;
            if (!silent)
            {
                UIService.ShowMessage(string.Format(Properties.MsgResources.TheDataSourceXIsNowOffline, dataSource.Name));
            }
        }

        /// <summary>
        /// Puts the current data source back online.
        /// </summary>
        public static void GoOnline()
        {
            var dataSource = DataSourceService.DataSource;
            if (dataSource == null || !dataSource.IsOffline)
            {
                return;
            }

            dataSource.IsGoingOnline = true;
            try
            {
                dataSource.IsOffline = false;
                LogManager.LogDebug($"{dataSource.Name} is back online.", DebugLevel.Datasource);
            }
            finally
            {
                dataSource.IsGoingOnline = false;
            }
        }
    }
}
