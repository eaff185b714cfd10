using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The current data source and its settings (see DataSourceService).
    /// </summary>
    public static class DataSourceManager
    {
        /// <summary>
        /// Whether the current data source keeps the earlier versions of its settings.
        /// </summary>
        public static bool AllowDataSourceSettingsHistory => DataSource?.AllowDataSourceSettingsHistory == true;

        public static BaseConnectionDataSource DataSource => DataSourceService.DataSource;

        /// <summary>
        /// The ID of the current data source; empty while there is none.
        /// </summary>
        public static Guid DataSourceID => DataSource?.ID ?? Guid.Empty;

        public static BaseConnectionDataSource[] DataSources => DataSourceService.DataSources;

        public static DataSourceSettings DataSourceSettings => DataSourceService.DataSourceSettings;

        public static DataSourceUserSettings UserSettings => DataSourceService.UserSettings;

        /// <summary>
        /// The version of the layout of the current data source's entries, kept by its root entry.
        /// </summary>
        public static int DataVersion => RootConnectionManager.RootConnection.Root.DataVersion;

        /// <summary>
        /// Gives the data source the password templates of the options (where they were kept
        /// before data sources had theirs) that it has none of the same name of.
        /// </summary>
        public static void MigratePasswordComplexity(BaseConnectionDataSource dataSource)
        {
            var names = dataSource.GetEditDataSourceSettings().PasswordConfigurationTemplates.Select(t => t.Name).ToList();
            foreach (var template in OptionManager.Options.PasswordConfigurationTemplates.Where(t => !names.Contains(t.Name)))
            {
                dataSource.SavePasswordTemplate(template, true);
            }
        }

        /// <summary>
        /// The settings a data source starts with: the default security provider and a new
        /// database identity.
        /// </summary>
        public static DataSourceSettings CreateNewDataSourceSettings()
        {
            return new DataSourceSettings
            {
                SecurityProviderName = DefaultSecurityProvider.ProviderName,
                DBID = Guid.NewGuid().ToString().ToUpperInvariant()
            };
        }

        /// <summary>
        /// Forgets the account the user signed in with, when it is that of the data source of
        /// the ID.
        /// </summary>
        public static void RemoveSessionState(string dataSourceID)
        {
            if (DataSource != null && string.Equals(DataSource.ID.ToString(), dataSourceID, StringComparison.OrdinalIgnoreCase))
            {
                DataSourceService.CurrentSessionState = new DataSourceSessionState();
            }
        }

        public static void SaveUserSettings()
        {
            DataSourceService.SaveUserSettings();
        }
    }
}
