/*
 * Describes the contact entry type with the same capability profile as the other document-category
 * entries: it is openable and grouped under Documents, with external, embedded, fullscreen, ping,
 * override and credential support turned off. It has no default operating system and returns an
 * empty launch parameter for every connection.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactDescriptor : ConnectionTypeDescriptor
    {
        public ContactDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_Contact, ConnectionType.Contact, Daldevel.RemoteDesktopManager.Managers.SvgNames.Contact)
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

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }
    }
}
