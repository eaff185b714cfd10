namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where an entry is saved.
    /// </summary>
    public enum ConnectionDataSourceDestination
    {
        Unknown,
        MainDataSource,

        /// <summary>
        /// The data source's own entries, as a migration of their layout saves them.
        /// </summary>
        Data,

        /// <summary>
        /// The user's private vault (the notifications list its entries under this value).
        /// </summary>
        Source,

        /// <summary>
        /// The shared data source (the notifications list its entries under this value).
        /// </summary>
        Destination
    }
}
