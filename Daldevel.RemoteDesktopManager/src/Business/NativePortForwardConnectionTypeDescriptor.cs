/*
 * Describes the port-forward connection type, whose host, port, user name, password and private
 * key all live in connection.Terminal. The constructor sets capability flags, and the getters and
 * setters map the generic host API onto Terminal fields. Setters return early on a null
 * connection, while the plain getters do not check it. Before use, PreparePrivateKey copies a key
 * chosen indirectly (another entry, a user-private entry, or the personal key template) into the
 * Terminal key fields, and it may also set the host user name and password from that source.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativePortForwardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const int SSHDefaultPort = 22;

        public NativePortForwardConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_PortForward, ConnectionType.PortForward, SvgNames.PortForward)
        {
            SupportEmbedded = true;
            SupportPreConnect = true;
            // External session closes are logged in the File mode of ConnectionLogCloseMode.
            SupportLogCloseExternal = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.File;
            SupportPrivateKey = true;
            IsGeneral = true;
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is built on each access, so callers cannot alter a shared keyword
                // list.
                return new string[] { "PUTTY", "PORTFORWARD", "PORT FORWARD" };
            }
        }

        public override string GetHost(Connection connection)
        {
            return connection.Terminal.Host;
        }

        /// <summary>
        /// The stored Terminal password is returned as is; the resolving argument is not consulted.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Terminal.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Terminal.HostPort;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Terminal.Username;
        }

        public override string GetHostWithPort(Connection connection)
        {
            var port = GetHostPort(connection);
            // Only a positive port is appended. For example, host "srv" with port 2222 gives
            // "srv:2222", while a port of 0 gives just "srv".
            string portStr = port > 0 ? ":" + port.ToString() : string.Empty;
            return GetHost(connection) + portStr;
        }

        public override string GetParameter(Connection connection)
        {
            // The parameter string is the host-with-port form, so it follows the same rule for
            // omitting non-positive ports.
            return GetHostWithPort(connection);
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Returns null for any connection that is not a PortForward, even when the Terminal
            // holds key data.
            if (connection.ConnectionType != ConnectionType.PortForward)
            {
                return null;
            }

            return connection.Terminal.ToPrivateKey();
        }

        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection connectionFrom = null;

            // The two lookups differ only in the service used. Both read PrivateKeyConnectionID
            // from the connection itself, and an ID that finds nothing falls through to the
            // UseMyPrivateKey check below.
            if (connection.Terminal.PrivateKeyType == PrivateKeyType.PrivateKeyConnection)
            {
                connectionFrom = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connection.Terminal.PrivateKeyType == PrivateKeyType.UserPick)
            {
                connectionFrom = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connectionFrom != null)
            {
                // only copy private key info
                connectionFrom = connectionFrom.Copy();
                // The PrivateKey override is applied to the object returned by Copy(), and the key
                // fields are then read from that object's Credentials.
                ConnectionOverrideService.ApplyOverride(connectionFrom, Daldevel.RemoteDesktopManager.OverrideMode.PrivateKey);

                // PrivateKeyType is replaced with the source's type, so after this call the
                // Terminal holds the key settings directly instead of pointing at another entry.
                connection.Terminal.PrivateKeyType = connectionFrom.Credentials.PrivateKeyType;
                connection.Terminal.PrivateKeyData = connectionFrom.Credentials.PrivateKeyData;
                connection.Terminal.PrivateKeyFileName = connectionFrom.Credentials.PrivateKeyFileName;
                connection.Terminal.PrivateKeyPassPhrase = connectionFrom.Credentials.PrivateKeyPassPhrase;
                connection.Terminal.PrivateKeyPromptForPassPhrase = connectionFrom.Credentials.PrivateKeyPromptForPassPhrase;

                // Blank override values leave the connection's existing user name and password
                // untouched; only non-empty ones replace them.
                if (!string.IsNullOrEmpty(connectionFrom.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = connectionFrom.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(connectionFrom.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = connectionFrom.Credentials.PrivateKeyOverridePassword;
                }

                return;
            }

            // Equality binds left to right, so this reads as (PrivateKeyType == UseMyPrivateKey)
            // == false: every type other than UseMyPrivateKey returns here without changes.
            if (connection.Terminal.PrivateKeyType == PrivateKeyType.UseMyPrivateKey == false)
            {
                return;
            }
            else
            {
                // The personal key template is copied field by field into the Terminal, following
                // the same overwrite and non-empty override rules as the entry lookup above.
                var connectionTemp = TemplateService.CreateMyPersonalPrivateKey();

                connection.Terminal.PrivateKeyType = connectionTemp.Credentials.PrivateKeyType;
                connection.Terminal.PrivateKeyData = connectionTemp.Credentials.PrivateKeyData;
                connection.Terminal.PrivateKeyFileName = connectionTemp.Credentials.PrivateKeyFileName;
                connection.Terminal.PrivateKeyPassPhrase = connectionTemp.Credentials.PrivateKeyPassPhrase;
                connection.Terminal.PrivateKeyPromptForPassPhrase = connectionTemp.Credentials.PrivateKeyPromptForPassPhrase;


                if (!string.IsNullOrEmpty(connectionTemp.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = connectionTemp.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(connectionTemp.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = connectionTemp.Credentials.PrivateKeyOverridePassword;
                }
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Terminal.Host = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Terminal.Password = password;

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            // Negative ports are ignored, so the previously stored port stays in place.
            if (port < 0)
            {
                return;
            }

            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection == null)
            {
                return;
            }

            connection.Terminal.Username = username;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            // The host is set without its port part first, then the port extracted with a default
            // of -1. When that default comes back, SetHostPort discards it and the stored port is
            // kept, so "srv:2222" sets both parts while "srv" changes only the host.
            SetHost(connection, BusinessManager.HelperService.TrimPort(host));
            SetHostPort(connection, BusinessManager.HelperService.ExtractPort(host, -1));
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }

            // Null or non-PortForward connections are left unchanged, mirroring the guard in
            // GetPrivateKey.
            if (connection.ConnectionType != ConnectionType.PortForward)
            {
                return;
            }

            connection.Terminal.SetPrivateKey(dataPrivateKey);
        }
    }
}
