/*
 * Describes a file-explorer connection type that runs embedded or built in but not externally, is
 * placed in the Email category, and has connection overrides turned off.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DropBoxExplorerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DropBoxExplorerConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_DropBox, ConnectionType.DropBox, Daldevel.RemoteDesktopManager.Managers.SvgNames.DropBox)
        {
            this.ConnectionCategory = ConnectionCategory.Email;
            this.SupportConnectionOverrides = false;
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportBuiltIn = true;
        }

        public override string GetParameter(Connection connection)
        {
            // The launch parameter is the account e-mail address from the connection's DropBox
            // settings rather than a host.
            return connection.DropBox.Email;
        }
    }
}
