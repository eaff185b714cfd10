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

        public static IConnectionDataSource DataSource { get; private set; }

        public static IConnectionDataSource[] DataSources { get; private set; } = new IConnectionDataSource[0];

        /// <summary>
        /// The settings the current data source keeps for all its users; the defaults for a data
        /// source that keeps none. The data source sets them when it loads them.
        /// </summary>
        public static DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();

        /// <summary>
        /// The user's private vault of the current data source; null where it offers none.
        /// </summary>
        public static IConnectionDataSource PrivateDataSource { get; set; }

        /// <summary>
        /// Makes the data source the current one and reads its entries.
        /// </summary>
        public static void ChangeDataSource(IConnectionDataSource dataSource)
        {
            DataSource = dataSource;
            CurrentSessionState = new DataSourceSessionState();
            ConnectionService.RefreshConnections();
        }

        /// <summary>
        /// Loads the data sources; the first start gets the local data source, an XML file in the
        /// user's settings folder.
        /// </summary>
        public static void LoadDataSources()
        {
            DataSources = new IConnectionDataSource[]
            {
                new XmlConnectionDataSource { Name = "Local Data Source", FileName = Path.Combine(FileService.ApplicationDataDirectory, "Connections.xml") }
            };
            ChangeDataSource(DataSources[0]);
        }
    }
}
