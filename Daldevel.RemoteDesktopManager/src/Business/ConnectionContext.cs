namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry a remote command runs for, and the account it runs as on the host.
    /// </summary>
    public class ConnectionContext
    {
        public ConnectionContext(Connection connection)
        {
            this.Connection = connection;
        }

        public Connection Connection { get; }

        public string HostDomain { get; set; }

        public string HostPassword { get; set; }

        public string HostUsername { get; set; }
    }
}
