using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The root entry of the current data source: the entry of type ConnectionRoot, or a default
    /// one named DEFAULT_ROOT_NAME where the data source has none.
    /// </summary>
    public static class RootConnectionManager
    {
        public const string DEFAULT_ROOT_NAME = "Root";

        public static Connection RootConnection
        {
            get
            {
                if (DataSourceService.DataSource == null)
                {
                    throw new RootException("No data source is loaded.");
                }

                return ConnectionService.Connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.ConnectionRoot)
                    ?? new Connection { ConnectionType = ConnectionType.ConnectionRoot, Name = DEFAULT_ROOT_NAME };
            }
        }

        /// <summary>
        /// Whether entries may be added at the top of the tree (outside any folder): when entries
        /// may be added at all.
        /// </summary>
        public static bool CanAddInRoot => SecurityManager.AllowAdd;

        /// <summary>
        /// Saves the root entry (with its data version) in the current data source.
        /// </summary>
        public static void Save(Connection root)
        {
            ConnectionService.SaveConnection(DataSourceService.DataSource, root, null, ConnectionDataSourceDestination.Data, true);
        }
    }
}
