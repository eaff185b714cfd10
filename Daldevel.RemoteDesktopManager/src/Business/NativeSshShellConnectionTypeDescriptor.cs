using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The built-in SSH shell: a terminal on the host over SSH. Its host, port, credentials and
    /// private key live in the entry's terminal section (Connection.Terminal). It opens in a tab
    /// only (the client's terminal).
    /// </summary>
    public class NativeSshShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int SSH_DEFAULT_PORT = 22;

        public NativeSshShellConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_NativeSshShell, ConnectionType.SSH, SvgNames.SshShell)
        {
            SupportBuiltIn = true;
            SupportEmbedded = true;
            SupportExternal = false;
            SupportPrivateKey = true;
            SupportNoCredentialLogon = true;
            ConnectionCategory = ConnectionCategory.Remote;
        }

        public override string[] Keywords => new[] { "SSH", "SHELL", "TERMINAL" };

        public override int GetDefaultPort(Connection connection)
        {
            return SSH_DEFAULT_PORT;
        }

        public override string GetHost(Connection connection)
        {
            return connection?.Terminal?.Host;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection?.Terminal?.Password;
        }

        /// <summary>
        /// The port of the entry; 0 when it keeps the usual SSH port.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            return connection?.Terminal?.HostPort ?? 0;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection?.Terminal?.Username;
        }

        /// <summary>
        /// The host, with ":port" when the entry names a port other than the usual one.
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            var host = this.GetHost(connection);
            var port = this.GetHostPort(connection);
            return port > 0 && port != SSH_DEFAULT_PORT && !string.IsNullOrEmpty(host) ? host + ":" + port : host;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            return connection?.Terminal?.ToPrivateKey();
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.Terminal.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Terminal.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Terminal.Username = userName;
        }

        /// <summary>
        /// Takes "host" or "host:port".
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            connection.Terminal.Host = BusinessHelper.TrimPort(host);
            var port = BusinessHelper.ExtractPort(host, -1);
            if (port > 0)
            {
                connection.Terminal.HostPort = port;
            }
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            connection.Terminal.SetPrivateKey(dataPrivateKey);
        }
    }
}
