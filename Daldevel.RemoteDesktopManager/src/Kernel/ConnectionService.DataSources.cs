using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static partial class ConnectionService
    {
        /// <summary>
        /// Takes the settings of the data source from its offline copy, when it has them.
        /// </summary>
        public static void LoadDataSourceSettingsFromOffline(BaseConnectionDataSource dataSource)
        {
            var settings = dataSource?.OfflineEngine?.DataSourceSettings;
            if (settings != null && dataSource == DataSourceService.DataSource)
            {
                DataSourceService.DataSourceSettings = settings;
            }
        }

        /// <summary>
        /// Shows no entry: the current data source could not be opened.
        /// </summary>
        public static void ClearConnections()
        {
            connections = new Connection[0];
        }

        /// <summary>
        /// Reloads the entries from the data source; false when there is none, its last opening
        /// failed or its second factor did not pass (it told the user why once), or it could not
        /// be read (the data source told the user why, and no entry is shown).
        /// </summary>
        public static bool RefreshConnections()
        {
            var dataSource = DataSource;
            if (dataSource == null || !IsReady)
            {
                connections = new Connection[0];
                return false;
            }

            try
            {
                connections = dataSource.GetConnections() ?? new Connection[0];
            }
            catch (Exception ex)
            {
                connections = new Connection[0];
                if (!dataSource.HandleLoadError(ex))
                {
                    LogManager.LogError(ex);
                }

                return false;
            }

            foreach (var connection in connections)
            {
                connection.DataSourceID = dataSource.ID;
            }

            return true;
        }

        /// <summary>
        /// Reads the current data source's settings again.
        /// </summary>
        public static void RefreshDataSourceSettings()
        {
            var dataSource = DataSource;
            if (dataSource == null)
            {
                return;
            }

            DataSourceService.DataSourceSettings = dataSource.GetDataSourceSettings() ?? new DataSourceSettings();
            SecurityProviderManager.LoadProvider(DataSourceService.DataSourceSettings);
        }

        /// <summary>
        /// Saves the entry in the data source and, unless in a batch, reloads the entries; false
        /// when the data source is read-only or did not save it.
        /// </summary>
        public static bool SaveConnection(IConnectionDataSource dataSource, Connection connection, Connection originalConnection = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Unknown, bool isBatch = false)
        {
            if (dataSource == null || connection == null || dataSource.IsReadOnly)
            {
                return false;
            }

            if (!dataSource.SaveConnection(connection).HasValue)
            {
                return false;
            }

            if (!isBatch && dataSource == DataSource)
            {
                RefreshConnections();
            }

            return true;
        }
    }
}
