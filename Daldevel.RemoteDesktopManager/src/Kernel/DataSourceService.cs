using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The data sources and the current one.
    /// </summary>
    public static partial class DataSourceService
    {
        /// <summary>
        /// The account the user signed in to the current data source with; a new, empty one each
        /// time the current data source changes.
        /// </summary>
        public static DataSourceSessionState CurrentSessionState { get; set; } = new DataSourceSessionState();

        public static BaseConnectionDataSource DataSource { get; private set; }

        public static BaseConnectionDataSource[] DataSources => System.Linq.Enumerable.ToArray(DataSourceList);

        /// <summary>
        /// The settings the current data source keeps for all its users; the defaults for a data
        /// source that keeps none. The data source sets them when it loads them.
        /// </summary>
        public static DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();

        /// <summary>
        /// The user's private vault of the current data source; null where it offers none.
        /// </summary>
        public static BaseConnectionDataSource PrivateDataSource { get; set; }
    }
}
