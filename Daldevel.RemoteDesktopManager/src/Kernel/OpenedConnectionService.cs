using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The entries that ConnectionService opened, each with its watcher (its session or
    /// process and the VPN opened before it). When one closes (Closed), the VPN opened for it is
    /// closed as its close mode says.
    /// </summary>
    public static class OpenedConnectionService
    {
        private static readonly Dictionary<Guid, ConnectionWatcher> watchers = new Dictionary<Guid, ConnectionWatcher>();

        /// <summary>
        /// The last entry opened; null after ClearLastOpenConnection.
        /// </summary>
        public static Connection LastOpenConnection { get; private set; }

        /// <summary>
        /// Records an entry that was opened, with what opening it gave.
        /// </summary>
        public static ConnectionWatcher Add(Connection connection, ConnectionResult connectionResult, VpnResult vpnResult)
        {
            var watcher = new ConnectionWatcher(connection, connectionResult, vpnResult);
            lock (watchers)
            {
                watchers[connection.ID] = watcher;
            }

            LastOpenConnection = connection;
            return watcher;
        }

        /// <summary>
        /// Whether the entry may be opened again while it is opened: its own setting, else the
        /// option AllowMultipleConnectionPerSession.
        /// </summary>
        public static bool AllowMultipleConnection(Connection connection)
        {
            var own = connection?.MetaInformation?.AllowMultipleConnections ?? DefaultBoolean.Default;
            if (own == DefaultBoolean.True)
            {
                return true;
            }

            if (own == DefaultBoolean.False)
            {
                return false;
            }

            return OptionService.Options.AllowMultipleConnectionPerSession;
        }

        public static void ClearLastOpenConnection()
        {
            LastOpenConnection = null;
        }

        /// <summary>
        /// Ends the opened entry: its tab in the main window, or its process.
        /// </summary>
        public static void Close(Guid connectionId)
        {
            var watcher = Find(connectionId);
            var view = (watcher?.ConnectionResult as EmbeddedConnectionResult)?.EmbeddedView;
            if (view == null)
            {
                var opened = OpenedConnectionManager.Connections.FirstOrDefault(c => c.ID == connectionId);
                view = opened == null ? null : EmbeddedViewService.GetEmbeddedView(opened);
            }

            if (view is IForm form)
            {
                EmbeddedViewService.Close(form);
            }
            else if (watcher?.Process != null)
            {
                try
                {
                    if (!watcher.Process.HasExited)
                    {
                        watcher.Process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // It ended meanwhile.
                }

                Closed(connectionId);
            }
            else if (watcher != null)
            {
                Closed(connectionId);
            }
        }

        /// <summary>
        /// Tells that the entry's session ended: it is no longer opened, and the VPN opened for
        /// it is closed unless it is to be left open.
        /// </summary>
        public static void Closed(Guid connectionId)
        {
            ConnectionWatcher watcher;
            lock (watchers)
            {
                if (!watchers.TryGetValue(connectionId, out watcher))
                {
                    return;
                }

                watchers.Remove(connectionId);
            }

            ConnectionLogManager.LogCloseConnection(watcher.Connection);
            var vpnResult = watcher.VpnResult;
            if (vpnResult != null && vpnResult.Opened && vpnResult.CloseMode == VPNCloseMode.Close)
            {
                try
                {
                    VPNService.CloseVPN(vpnResult);
                }
                catch (Exception exception)
                {
                    LogManager.LogError(exception);
                }
            }
        }

        /// <summary>
        /// The watcher of the opened entry with this ID; null when it is not opened.
        /// </summary>
        public static ConnectionWatcher Find(Guid id)
        {
            lock (watchers)
            {
                return watchers.TryGetValue(id, out var watcher) ? watcher : null;
            }
        }

        /// <summary>
        /// Whether the entry is opened (by ConnectionService, or in a tab of the main window).
        /// </summary>
        public static bool IsOpened(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return Find(connection.ID) != null || OpenedConnectionManager.Connections.Any(c => c.ID == connection.ID);
        }

        /// <summary>
        /// Forgets the entries whose process has ended (closing their VPN).
        /// </summary>
        public static void UpdateOpenedConnections()
        {
            ConnectionWatcher[] ended;
            lock (watchers)
            {
                ended = watchers.Values.Where(w => w.Process != null && BusinessHelper.HasExited(w.Process)).ToArray();
            }

            foreach (var watcher in ended)
            {
                Closed(watcher.Connection.ID);
            }
        }
    }
}
