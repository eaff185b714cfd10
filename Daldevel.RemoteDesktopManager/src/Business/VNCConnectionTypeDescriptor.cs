using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// VNC entries: the server and its port, and the sign-in, are kept in the entry's VNC
    /// section; the program opens them in a tab of the main window only (VNCConnectionConnector
    /// Descriptor chooses, the client's ARD control shows the session).
    /// </summary>
    public class VNCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int DefaultPort = 5900;

        public VNCConnectionTypeDescriptor()
            : this(BusinessResources.ConnectionType_VNC, ConnectionType.VNC)
        {
        }

        /// <summary>
        /// A type whose entries keep their server and sign-in as VNC entries do.
        /// </summary>
        protected VNCConnectionTypeDescriptor(string name, ConnectionType connectionType)
            : base(name, connectionType, SvgNames.VNC)
        {
            SupportEmbedded = true;
            SupportExternal = false;
            SupportBatchEdit = true;
            IsGeneral = true;
            ConnectionCategory = ConnectionCategory.RemoteDesktop;
        }

        public override string[] Keywords => new[] { "VNC", "RFB" };

        public override int GetDefaultPort(Connection connection)
        {
            return DefaultPort;
        }

        public override string GetHost(Connection connection)
        {
            return connection?.VNC?.Host ?? string.Empty;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection?.VNC?.MsDomain ?? string.Empty;
        }

        /// <summary>
        /// The password the session signs in with: the VNC password, or the password of the user
        /// name when the entry has one.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            var vnc = connection?.VNC;
            if (vnc == null)
            {
                return string.Empty;
            }

            return (string.IsNullOrEmpty(vnc.MsUser) ? vnc.Password : vnc.MsPassword) ?? string.Empty;
        }

        /// <summary>
        /// The port of the entry; -1 when it has none (the session then uses 5900).
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            if (connection?.VNC == null)
            {
                return 0;
            }

            return connection.VNC.Port > 0 ? connection.VNC.Port : -1;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection?.VNC?.MsUser ?? string.Empty;
        }

        public override string GetHostWithPort(Connection connection)
        {
            if (connection?.VNC == null)
            {
                return string.Empty;
            }

            return BusinessHelper.BuildHost(connection.VNC.Host, connection.VNC.Port);
        }

        /// <summary>
        /// Keeps the host; a port written after it ("host:5901") becomes the entry's port.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            this.SetHostWithPort(connection, host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection?.VNC != null)
            {
                connection.VNC.MsDomain = domain;
            }
        }

        /// <summary>
        /// Sets the VNC password, or the password of the user name when the entry has one.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            var vnc = connection?.VNC;
            if (vnc == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(vnc.MsUser))
            {
                vnc.Password = password;
            }
            else
            {
                vnc.MsPassword = password;
            }

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection?.VNC != null)
            {
                connection.VNC.Port = port;
            }
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection?.VNC != null)
            {
                connection.VNC.MsUser = userName;
            }
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection?.VNC == null)
            {
                return;
            }

            connection.VNC.Host = BusinessHelper.TrimPort(host);
            var port = BusinessHelper.ExtractPort(host, -1);
            if (port > 0)
            {
                connection.VNC.Port = port;
            }
        }
    }
}
