namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    /// <summary>
    /// A client of a remote management (proxy) server: the server, close to the hosts, that runs
    /// an entry's remote commands for this program (RemoteCommandManager).
    /// </summary>
    public class RemoteManagementClient
    {
        public RemoteManagementClient(ClientApplicationInfo clientInfo, string host, int port)
        {
            this.ClientInfo = clientInfo;
            this.Host = host;
            this.Port = port;
        }

        /// <summary>
        /// This program, as it presents itself to the server.
        /// </summary>
        public ClientApplicationInfo ClientInfo { get; }

        /// <summary>
        /// The server's host name or IP address.
        /// </summary>
        public string Host { get; }

        public int Port { get; }

        public override string ToString()
        {
            return this.Host + ":" + this.Port;
        }
    }
}
