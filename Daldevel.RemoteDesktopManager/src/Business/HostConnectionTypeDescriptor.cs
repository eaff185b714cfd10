/*
 * Describes the generic host entry type. It maps the generic host, domain, user name and password
 * directly onto the connection's HostDetails sub-object. Every accessor except GetParameter
 * returns null, false or does nothing when the connection is null. Keywords adds alternative terms
 * under which the type can be matched.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class HostConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public HostConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_Host, Daldevel.RemoteDesktopManager.ConnectionType.Host, Daldevel.RemoteDesktopManager.Managers.SvgNames.Host)
        {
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
                // A new array is built on each read, so changes a caller makes to it do not carry
                // over.
                return new string[] { "COMPUTER", "PC", "SERVER" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            // Host, domain, user name and password are stored in separate HostDetails fields;
            // nothing is split or joined here.
            return connection.HostDetails.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.HostDetails.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.HostDetails.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            return connection.HostDetails.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The host name doubles as the parameter text for the entry.
            return connection.HostDetails.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            connection.HostDetails.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }
            connection.HostDetails.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            // The value is stored as given, including null or empty, and true is returned once a
            // connection exists.
            connection.HostDetails.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            connection.HostDetails.UserName = userName;
        }
    }
}
