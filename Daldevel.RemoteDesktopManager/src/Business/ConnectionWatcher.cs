using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry that is opened: what opening it gave (its session or process), and the VPN
    /// opened before it, closed after it.
    /// </summary>
    public class ConnectionWatcher
    {
        public ConnectionWatcher(Connection connection, ConnectionResult connectionResult, VpnResult vpnResult)
        {
            this.Connection = connection;
            this.ConnectionResult = connectionResult;
            this.VpnResult = vpnResult;
        }

        public Connection Connection { get; }

        /// <summary>
        /// The comment the user gave when opening the entry, for the connection log.
        /// </summary>
        public string Comment { get; set; }

        public ConnectionResult ConnectionResult { get; set; }

        /// <summary>
        /// The process of an external session; null for an embedded one.
        /// </summary>
        public Process Process => this.ConnectionResult?.Process;

        public VpnResult VpnResult { get; set; }
    }
}
