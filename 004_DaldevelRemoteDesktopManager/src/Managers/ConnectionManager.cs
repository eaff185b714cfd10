using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The entries of the current data source (see ConnectionService).
    /// </summary>
    public static partial class ConnectionManager
    {
        public static Connection[] Connections => ConnectionService.Connections;

        public static IConnectionDataSource DataSource => ConnectionService.DataSource;

        public static bool IsReady => ConnectionService.IsReady;

        public static Connection CreateVirtualGroupConnection(string groupName)
        {
            return ConnectionService.CreateVirtualGroupConnection(groupName);
        }

        public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            return ConnectionService.FindConnectionGroup(groupName, allowNull);
        }

        public static Connection GetVirtualGroupConnection(string groupName)
        {
            return ConnectionService.GetVirtualGroupConnection(groupName);
        }

        public static bool RefreshConnections()
        {
            return ConnectionService.RefreshConnections();
        }

        public static DataSourceSettings DataSourceSettings => ConnectionService.DataSourceSettings;

        public static Connection CreateConnectionInstance(ConnectionType connectionType)
        {
            return ConnectionService.CreateConnectionInstance(connectionType);
        }

        public static Connection FindConnection(string connectionId)
        {
            return ConnectionService.FindConnection(connectionId);
        }
    }
}
