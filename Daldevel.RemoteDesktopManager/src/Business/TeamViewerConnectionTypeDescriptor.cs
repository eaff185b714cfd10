/*
 * Holds two types: the TeamViewer console connector descriptor, which only inherits, and the type
 * descriptor. The type descriptor marks the type as web content with credentials, credential
 * repository and overrides, and reads and writes the user name and password on the entry's
 * TeamViewerConsole settings.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TeamViewerConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class TeamViewerConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Embedded opening is on while external opening is off.
        /// </summary>
        public TeamViewerConsoleConnectionTypeDescriptor() : 
            base(BusinessResources.ConnectionType_TeamViewerConsole, ConnectionType.TeamViewerConsole, SvgNames.TeamViewerConsole)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.ConnectionCategory = ConnectionCategory.Web;
        }

        /// <summary>
        /// Returns the stored password as is; the resolving flag is not used here.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.TeamViewerConsole.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.TeamViewerConsole.UserName;
        }

        /// <summary>
        /// Always reports success after the assignment.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.TeamViewerConsole.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.TeamViewerConsole.UserName = userName;
        }
    }
}
