namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A store of entries.
    /// </summary>
    public interface IConnectionDataSource
    {
        System.Guid ID { get; }

        bool IsEnterpriseDataSource { get; }

        bool IsOffline { get; }

        bool IsReadOnly { get; }

        string Name { get; }

        /// <summary>
        /// The shared states of the entries (checked out, being edited).
        /// </summary>
        StateSubDataSource State { get; }

        bool DeleteConnection(Connection connection);

        Connection[] GetConnections();

        bool? SaveConnection(Connection connection);
    }
}
