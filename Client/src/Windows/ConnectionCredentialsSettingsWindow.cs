/*
 * Credential settings dialog that supplies a credential general page. Before the shared save, it
 * copies the chosen descriptor's type and subtype onto the connection's credentials.
 */
using Client.Helpers;
using Client.Views.Connections.CredentialSettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
    public sealed class ConnectionCredentialsSettingsWindow : BaseConnectionSettingsWindow
    {
        #region Constructor
        public ConnectionCredentialsSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {
        }
        #endregion

        protected override Widget GetGeneralSettings()
        {
            return new CredentialGeneralSettingsView(Connection, Connection.Group);
        }

        protected override void Save()
        {
            // These are written before base.Save, so they stay set on the connection even if a
            // page then fails and the dialog remains open.
            Connection.Credentials.CredentialType = CredentialResolverConnectionTypeDescriptor.ToCredentialResolverConnectionType(Descriptor.TypeValue);
            Connection.Credentials.ConnectionSubType = Descriptor.SubType;

            base.Save();
        }
    }
}
