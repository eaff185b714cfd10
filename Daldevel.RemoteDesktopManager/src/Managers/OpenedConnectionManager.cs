using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The entries that are opened, and whether each is shown embedded in the main window.
    /// </summary>
    public static class OpenedConnectionManager
    {
        private static readonly Dictionary<Connection, bool> opened = new Dictionary<Connection, bool>();

        public static void Add(Connection connection, bool embedded)
        {
            lock (opened)
            {
                opened[connection] = embedded;
            }
        }

        /// <summary>
        /// The opened entries, in no particular order.
        /// </summary>
        public static Connection[] Connections
        {
            get
            {
                lock (opened)
                {
                    return opened.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// The opened entries as OpenedConnection items, by name.
        /// </summary>
        public static OpenedConnection[] OpenedConnections => Connections
            .OrderBy(connection => connection.Name, System.StringComparer.CurrentCultureIgnoreCase)
            .Select(connection => new OpenedConnection { ConnectionID = connection.ID, ConnectionType = connection.ConnectionType, Name = connection.Name })
            .ToArray();

        public static bool IsOpenedEmbedded(Connection connection)
        {
            lock (opened)
            {
                return opened.Any(pair => pair.Value && pair.Key.ID == connection.ID);
            }
        }

        /// <summary>
        /// The entry's session ended: it is no longer opened, and what was opened for it (its
        /// VPN) is closed as Kernel.OpenedConnectionService.Closed says.
        /// </summary>
        public static void Remove(Connection connection)
        {
            lock (opened)
            {
                opened.Remove(connection);
            }

            Kernel.OpenedConnectionService.Closed(connection.ID);
        }
    }
}
