namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A store of entries.
    /// </summary>
    public interface IConnectionDataSource
    {
        DataSourceCategory DataSourceCategory { get; }

        DataSourceCategoryDetail DataSourceCategoryDetail { get; }

        DataSourceType DataSourceType { get; }

        DataSourceUsage DataSourceUsage { get; }

        System.Guid ID { get; }

        /// <summary>
        /// Whether the data source keeps settings shared by its users (DataSourceSettings); a
        /// local file keeps none.
        /// </summary>
        bool IsDataSourceSettingsSupported { get; }

        bool IsEnterpriseDataSource { get; }

        bool IsOffline { get; }

        bool IsReadOnly { get; }

        string Name { get; }

        /// <summary>
        /// The users of the data source and their rights.
        /// </summary>
        SecuritySubDataSource Security { get; }

        /// <summary>
        /// The shared states of the entries (checked out, being edited).
        /// </summary>
        StateSubDataSource State { get; }

        /// <summary>
        /// The name of the data source kind's icon (see SvgNames).
        /// </summary>
        string SvgName { get; }

        /// <summary>
        /// The data source kind's name as the user reads it.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// The user's own settings in the data source (e.g. their accounts of the password
        /// managers that entries take credentials from).
        /// </summary>
        DataSourceUserSettings UserSettings { get; set; }

        /// <summary>
        /// Removes the entry; false when it was not there or could not be removed.
        /// </summary>
        bool DeleteConnection(Connection connection);

        Connection[] GetConnections();

        /// <summary>
        /// Saves the entry: true when it replaced a stored one, false when it was added, null
        /// when it was not saved.
        /// </summary>
        bool? SaveConnection(Connection connection);

        /// <summary>
        /// Writes UserSettings where the data source keeps them for the user; a data source that
        /// keeps them in its own definition leaves that to the saving of the data source list.
        /// </summary>
        void SaveUserSettings();
    }
}
