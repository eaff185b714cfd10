namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A store of entries.
    /// </summary>
    public interface IConnectionDataSource
    {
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

        bool DeleteConnection(Connection connection);

        Connection[] GetConnections();

        bool? SaveConnection(Connection connection);

        /// <summary>
        /// The user's own settings in the data source (e.g. their accounts of the password
        /// managers that entries take credentials from).
        /// </summary>
        DataSourceUserSettings UserSettings { get; set; }

        /// <summary>
        /// Writes UserSettings where the data source keeps them for the user; a data source that
        /// keeps them in its own definition leaves that to the saving of the data source list.
        /// </summary>
        void SaveUserSettings();
    }
}
