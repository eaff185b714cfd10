/*
 * Describes a remote-control connection type that can run embedded and supports overrides. It
 * reads and writes host, domain, user name and password on the connection's Dameware settings.
 * Opened sessions are found through the inherited process-based lookup, using PROCESS_NAME. Only
 * SetHost checks for a null connection; the other accessors use the connection directly.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DamewareConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// PROCESS_NAME is APPLICATION_FILE_NAME without the .exe extension, and it is the value
        /// GetOpenedConnections hands to the base process lookup.
        /// </summary>
        public const string APPLICATION_FILE_NAME = "dwrcc.exe", APPLICATION_NAME = "DameWare Mini Remote Control", PROCESS_NAME = "dwrcc";

        public DamewareConnectionTypeDescriptor() : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Dameware, ConnectionType.Dameware, Daldevel.RemoteDesktopManager.Managers.SvgNames.Dameware)
        {
            this.SupportEmbedded = true;
            this.SupportConnectionOverrides = true;
            this.RegisterInstallationPaths();
        }


        public override string GetHost(Connection connection)
        {
            return connection.Dameware.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Dameware.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Dameware.Password;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Returns whatever the inherited lookup finds for processes with this name.
            return base.GetOpenedConnectionsFromProcess(PROCESS_NAME);
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            // The host is stored as given, without the TrimPort step that the ICA and command-line
            // descriptors apply.
            connection.Dameware.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.Dameware.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Dameware.Password = password;

            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Dameware.UserName = userName;
        }

        private void RegisterInstallationPaths()
        {
        }
    }
}
