/*
 * Describes the Intel AMT connection type, which opens only embedded. Host and port live in the
 * connection's Intel sub-object as separate Host and Port fields. GetHost and SetHost pass the
 * host through BusinessHelper.TrimPort, and GetHostWithPort rebuilds the host:port form from the
 * two fields. SetHostWithPort is the one path that stores host text without trimming.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class IntelAMTConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public IntelAMTConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_IntelAMT, Daldevel.RemoteDesktopManager.ConnectionType.IntelAMT, Daldevel.RemoteDesktopManager.Managers.SvgNames.IntelAMT)
        {
            SupportAfterDisconnectEvent = true;
            SupportExternal = false;
            SupportEmbedded = true;
            SupportPing = true;
            SupportBuiltIn = true;
            // Connection overrides are turned off for this type.
            SupportConnectionOverrides = false;
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "VPRO" };
            }
        }

        public override string GetHost(Connection connection)
        {
            // The stored host goes through TrimPort before being returned, so a port inside the
            // Host text never reaches callers of this getter.
            return BusinessHelper.TrimPort(connection.Intel.Host);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Intel.Password;
        }

        /// <summary>
        /// Reads the separate Port field, which SetHostPort writes.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            return connection.Intel.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Intel.Username;
        }

        public override string GetHostWithPort(Connection connection)
        {
            // The port is appended only when it is positive. For example, Host "amt01" with Port
            // 16994 gives "amt01:16994", while Port 0 gives "amt01".
            if (connection.Intel.Port > 0)
            {
                return connection.Intel.Host + ":" + connection.Intel.Port;
            }
            return connection.Intel.Host;
        }

        public override bool IsOfType(Daldevel.RemoteDesktopManager.ConnectionType connectionType, string connectionSubType)
        {
            // Only the connection type is compared; any sub-type string matches.
            return base.ConnectionType == connectionType;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            // The host is trimmed on the way in, so the port is never kept inside the Host field
            // through this setter.
            connection.Intel.Host = BusinessHelper.TrimPort(host);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            connection.Intel.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }
            // The host is stored without a port; the port is kept in the Port field.
            SetHost(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Intel.Host), port));
            // Port is written after SetHost has stored the trimmed host. GetHostWithPort then
            // rebuilds "host:port" from these two fields.
            connection.Intel.Port = port;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            connection.Intel.Username = userName;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            // The text is stored exactly as given, without TrimPort, and Port is not touched;
            // GetHost still trims the value when it is read back.
            connection.Intel.Host = host;
        }
    }
}
