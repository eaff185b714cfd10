using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The current data source.
    /// </summary>
    public static class DataSourceService
    {
        public static IConnectionDataSource DataSource { get; set; }

        /// <summary>
        /// The user's private vault of the current data source; null where it offers none.
        /// </summary>
        public static IConnectionDataSource PrivateDataSource { get; set; }
    }
}
