/*
 * Describes the command-line connection type, a miscellaneous private-cloud entry that supports
 * pre-connect, external and embedded launch, credentials and a credential repository. Host,
 * domain, user name and password live in the connection's Cmd settings, while the launch parameter
 * is the connection's CommandLine string. The setters return without change for a null connection.
 * SetHost strips any port, whereas SetHostWithPort stores the host text as given.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CommandLineConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CommandLineConnectionTypeDescriptor() : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_CommandLine, ConnectionType.CommandLine, Daldevel.RemoteDesktopManager.Managers.SvgNames.CommandLine)
        {
            this.IsMisc = true;
            this.SupportPreConnect = true;
            this.SupportExternal = true;
            this.SupportEmbedded = true;
            this.ConnectionCategory = ConnectionCategory.PrivateCloud;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportBuiltIn = true;
        }

        public override string[] Keywords
        {
            get { return new string[] { "CMD", "DOS" }; }
        }

        public override string GetHost(Connection connection)
        {
            return connection.Cmd.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Cmd.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Cmd.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Cmd.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.CommandLine;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // TrimPort drops any port suffix, so the stored host is the bare name.
            connection.Cmd.Host = BusinessHelper.TrimPort(host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.Cmd.Domain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection, so callers can tell that nothing was stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Cmd.Password = password;

            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            this.SetHost(connection, BusinessHelper.BuildHost(BusinessHelper.TrimPort(connection.Cmd.Host), port));
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Cmd.UserName = userName;
        }

        public override void SetHostWithPort(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // Unlike SetHost, no TrimPort is applied here, so a value such as host:8080 is kept
            // whole.
            connection.Cmd.Host = host;     //We don't use host with protocol for command line connection
        }
    }
}
