/*
 * Describes the sync entry type, an openable item grouped under Documents with no external,
 * embedded, fullscreen, ping, override or credential support. Domain, user name and password are
 * read from and written to the connection's Sync settings. Each accessor guards against a null
 * connection: the getters return null, the void setters return without change, and SetHostPassword
 * returns false. The launch parameter is always an empty string.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionSyncTypeDescriptor : ConnectionTypeDescriptor
    {
        public ConnectionSyncTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Sync, ConnectionType.Sync, Daldevel.RemoteDesktopManager.Managers.SvgNames.Sync)
        {
            this.SupportOpen = true;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.Documents;
            this.SupportConnectionOverrides = false;
            this.SupportCredentialRepository = false;
            this.SupportCredentials = false;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.Sync.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.Sync.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.Sync.UserName;
        }

        /// <summary>
        /// No command-line parameter applies to this type, so the empty string is returned for
        /// every connection, including a null one.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.Sync.Domain = domain;
        }

        /// <summary>
        /// True means the password was stored; false is returned only when there is no connection.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Sync.Password = password;

            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Sync.UserName = userName;
        }
    }
}
