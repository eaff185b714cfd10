using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The user's own settings in the current data source.
    /// </summary>
    public static partial class DataSourceService
    {
        /// <summary>
        /// The user's settings in the current data source, made empty the first time; an empty
        /// set, not kept, while there is no current data source.
        /// </summary>
        public static DataSourceUserSettings UserSettings
        {
            get
            {
                if (DataSource == null)
                {
                    return new DataSourceUserSettings();
                }

                return DataSource.UserSettings ?? (DataSource.UserSettings = new DataSourceUserSettings());
            }
        }

        /// <summary>
        /// Writes the user's settings: in the data source where it keeps them, and with the
        /// definitions of the data sources, which the saving of the options writes.
        /// </summary>
        public static void SaveUserSettings()
        {
            DataSource?.SaveUserSettings();
            OptionManager.SaveOptions();
        }
    }
}
