using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The entries of the current data source (see ConnectionService).
    /// </summary>
    public static partial class ConnectionManager
    {
        public static Connection[] Connections => ConnectionService.Connections;

        public static void OpenConnection(Connection connection)
        {
            ConnectionService.OpenConnection(connection, OpenConnectionMode.Default);
        }

        /// <summary>
        /// The entries as last loaded (see ConnectionService.ConnectionsCache).
        /// </summary>
        public static Connection[] ConnectionsCache => ConnectionService.ConnectionsCache;

        public static BaseConnectionDataSource DataSource => ConnectionService.DataSource;

        public static bool IsReady
        {
            get { return ConnectionService.IsReady; }
            set { ConnectionService.IsReady = value; }
        }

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

        public static bool SaveConnection(BaseConnectionDataSource dataSource, Connection connection, Connection originalConnection, ConnectionDataSourceDestination destination, bool isBatch = false)
        {
            return ConnectionService.SaveConnection(dataSource, connection, originalConnection, destination, isBatch);
        }

        public static Connection CreateConnectionInstance(ConnectionType connectionType)
        {
            return ConnectionService.CreateConnectionInstance(connectionType);
        }

        public static Connection FindConnection(string connectionId)
        {
            return ConnectionService.FindConnection(connectionId);
        }

        /// <summary>
        /// The entry with the ID: one of the data source, else one that is opened (a personal or
        /// a quick-connect entry); null when there is none.
        /// </summary>
        public static Connection FindConnection(Guid connectionId)
        {
            return FindConnection(connectionId.ToString()) ?? OpenedConnectionManager.Connections.FirstOrDefault(c => c.ID == connectionId);
        }

        /// <summary>
        /// Brings the tab that shows the entry to the front; nothing when no tab shows it.
        /// </summary>
        public static void FocusConnection(Connection connection)
        {
            if (EmbeddedViewService.GetEmbeddedView(connection) is IForm form)
            {
                EmbeddedViewService.Focus(form);
            }
        }
    }
}
