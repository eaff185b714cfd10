/*
 * Edits the user name, domain and password stored on an entry's Credentials. The entry is kept
 * from construction because Save takes no arguments. Save copies the three fields back as typed
 * and always succeeds.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The page of the plain credentials (no credential resolver): a user name, a domain and a
    /// password, kept in the entry's credentials.
    /// </summary>
    [EditorForTypeDescriptor(typeof(DefaultCredentialResolverConnectionTypeDescriptor))]
    public class UsernamePasswordCredentialSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtUserName;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPassword;

        private readonly Connection credentialsConnection;

        public UsernamePasswordCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.UsernamePasswordCredentialSettingsView"))
        {
        }

        /// <summary>
        /// This constructor takes the builder so the same one supplies the base widget and, through
        /// Autoconnect, the private fields.
        /// </summary>
        private UsernamePasswordCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.credentialsConnection = credentialsConnection;
            // Ties the show-password button to txtPassword; the object is not stored.
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butShowPassword"), this.txtPassword);
            // Null values show as empty text, so saving an untouched page turns them into empty
            // strings.
            this.txtUserName.Text = credentialsConnection.Credentials.UserName ?? string.Empty;
            this.txtDomain.Text = credentialsConnection.Credentials.Domain ?? string.Empty;
            this.txtPassword.Text = credentialsConnection.Credentials.Password ?? string.Empty;
        }

        public bool Save()
        {
            // Nothing is trimmed here: a name or password with leading or trailing spaces is
            // stored exactly as typed.
            this.credentialsConnection.Credentials.UserName = this.txtUserName.Text;
            this.credentialsConnection.Credentials.Domain = this.txtDomain.Text;
            this.credentialsConnection.Credentials.Password = this.txtPassword.Text;
            return true;
        }
    }
}
