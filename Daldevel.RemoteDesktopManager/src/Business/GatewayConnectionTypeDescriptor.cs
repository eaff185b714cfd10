/*
 * Describes the gateway connection type. It has no storage of its own: the host, domain, user name
 * and password are read from and written to the gateway fields of the connection's RDP sub-object,
 * so editing a gateway entry edits those RDP gateway settings. Every accessor except GetParameter
 * returns null, false or does nothing when the connection is null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class GatewayConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GatewayConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_Gateway, Daldevel.RemoteDesktopManager.ConnectionType.Gateway, Daldevel.RemoteDesktopManager.Managers.SvgNames.Gateway)
        {
            // Capability flags read by the shared ConnectionTypeDescriptor logic; this type
            // supports credentials, overrides, and both embedded and external opening.
            SupportConnectionOverrides = true;
            ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Connections;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportEmbedded = true;
            SupportExternal = true;
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "RDP" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            // The generic host of this entry is the RDP gateway host name, not an RDP target host.
            return connection.RDP.GatewayHostname;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.RDP.GatewayDomain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.RDP.GatewayPassword;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.RDP.GatewayUserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The gateway host name is also the parameter shown for the entry.
            return connection.RDP.GatewayHostname;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            connection.RDP.GatewayHostname = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }
            connection.RDP.GatewayDomain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            // The password is stored as given, even when null or empty; the method returns true
            // whenever a connection exists.
            connection.RDP.GatewayPassword = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            // User name and domain are kept in separate fields and are not combined here.
            connection.RDP.GatewayUserName = userName;
        }
    }
}
