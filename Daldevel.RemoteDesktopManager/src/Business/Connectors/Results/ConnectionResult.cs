using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// What opening an entry gave: the entry, the process of an external client, and for a
    /// tunnel (VPN, SSH or proxy tunnel) the local port it listens on.
    /// </summary>
    public class ConnectionResult
    {
        public ConnectionResult()
        {
        }

        public ConnectionResult(Connection connection)
        {
            this.Connection = connection;
            this.ConnectionType = connection?.ConnectionType ?? default(ConnectionType);
        }

        public Connection Connection { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Whether the entry opened through the tunnel must reach its host as "localhost".
        /// </summary>
        public DefaultBoolean ForceLocalhost { get; set; } = DefaultBoolean.Default;

        /// <summary>
        /// The process of an external client; null for an embedded session.
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// The local port a tunnel listens on; 0 when it picked none.
        /// </summary>
        public int VpnDynamicPort { get; set; }
    }
}
