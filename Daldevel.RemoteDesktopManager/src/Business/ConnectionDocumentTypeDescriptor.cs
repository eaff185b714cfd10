/*
 * Describes the document entry type. It can only be opened: external and embedded launch,
 * fullscreen, ping, overrides and credentials are all turned off, and it is grouped under
 * Documents. Its launch parameter is always empty, and the only host value it exposes is a
 * password kept in the connection's Document settings.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionDocumentTypeDescriptor : ConnectionTypeDescriptor
    {
        public ConnectionDocumentTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Document, ConnectionType.Document, Daldevel.RemoteDesktopManager.Managers.SvgNames.Document)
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

        /// <summary>
        /// A null connection gives null here, while SetHostPassword signals the same case by
        /// returning false.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.Document.Password;
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Document.Password = password;

            return true;
        }
    }
}
