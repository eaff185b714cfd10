/*
 * Edits the LastPass sign-in of a credential entry and the vault site it points to. The
 * constructor loads the account, password, prompt flag, site name and site ID from the entry's
 * Credentials, and Save writes them back. The browse handler signs in with what is currently
 * typed, not what was saved. On OK it replaces both the shown site name and the hidden site ID.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The page of a LastPass credential: the LastPass account, its master password (or asked
    /// each time), and the site of its vault, picked with "...".
    /// </summary>
    [EditorForTypeDescriptor(typeof(LastPassCredentialResolverConnectionTypeDescriptor))]
    public class LastPassCredentialSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtAccountName;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly CheckButton chkAlwaysPrompt;
        [Builder.Object] private readonly Entry txtSite;

        private readonly Connection credentialsConnection;
        /// <summary>
        /// This is the ID of the chosen site, kept beside txtSite because the text box shows only
        /// its name. It changes only through the browse dialog, so site text typed by hand is saved
        /// with the previous ID.
        /// </summary>
        private string siteID;

        public LastPassCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.LastPassCredentialSettingsView"))
        {
        }

        private LastPassCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.credentialsConnection = credentialsConnection;
            // Ties the show-password button to the password entry; the instance is not kept,
            // because nothing here uses it later.
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butShowPassword"), this.txtPassword);
            var credentials = credentialsConnection.Credentials;
            this.txtAccountName.Text = credentials.LastPassAccountName ?? string.Empty;
            this.txtPassword.Text = credentials.LastPassPassword ?? string.Empty;
            this.chkAlwaysPrompt.Active = credentials.LastPassAlwaysPromptForPassword;
            this.txtSite.Text = credentials.LastPassName ?? string.Empty;
            this.siteID = credentials.LastPassID;
        }

        public bool Save()
        {
            var credentials = this.credentialsConnection.Credentials;
            credentials.LastPassAccountName = this.txtAccountName.Text;
            credentials.LastPassPassword = this.txtPassword.Text;
            credentials.LastPassAlwaysPromptForPassword = this.chkAlwaysPrompt.Active;
            credentials.LastPassName = this.txtSite.Text;
            credentials.LastPassID = this.siteID;
            return true;
        }

        /// <summary>
        /// Signs in to the account as typed and lets the user pick a site of its vault.
        /// </summary>
        private void OnBrowseSites(object sender, EventArgs args)
        {
            // A throwaway CredentialsConnection is built from the typed values, so unsaved edits
            // to the account or password are the ones used to list the sites.
            var window = new SelectLastPassEntryWindow(new CredentialsConnection { LastPassAccountName = this.txtAccountName.Text, LastPassPassword = this.txtPassword.Text, LastPassAlwaysPromptForPassword = this.chkAlwaysPrompt.Active });
            try
            {
                // Name and ID are updated together, and only on OK with an account chosen; a
                // cancel or an empty choice leaves both as they were.
                if ((ResponseType)window.Run() == ResponseType.Ok && window.SelectedAccount != null)
                {
                    this.txtSite.Text = window.SelectedAccount.Name;
                    this.siteID = window.SelectedAccount.Id;
                }
            }
            finally
            {
                window.Destroy();
            }
        }
    }
}
