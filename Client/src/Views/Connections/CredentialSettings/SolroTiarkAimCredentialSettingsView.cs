/*
 * Edits the SolroTiark AIM fields of a connection's Credentials through a notebook page built from
 * a builder file. The constructor binds the widgets, then LoadSettings copies each stored value
 * into its widget. Save copies the widgets back in the same field order. The event handlers only
 * change widget state (masking, sensitivity, text), so nothing reaches Credentials until Save
 * runs. The connection passed in is the single piece of shared state: loading reads its
 * Credentials and saving writes them in place.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(SolroTiarkAimCredentialResolverConnectionTypeDescriptor))]
    public class SolroTiarkAimCredentialSettingsView : Notebook, ISettingPage
    {
        #region Widgets
        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly Entry txtApplicationID;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtWebServiceURL;
        [Builder.Object] private readonly Entry txtAppServerURL;
        [Builder.Object] private readonly Entry txtSafeName;
        [Builder.Object] private readonly Entry txtFolder;
        [Builder.Object] private readonly Entry txtObject;
        [Builder.Object] private readonly Gtk.Image imgShowPassword;
        #endregion

        /// <summary>
        /// Holds the caller's connection rather than a copy of its values, so Save changes the
        /// caller's Credentials object directly.
        /// </summary>
        private readonly Connection credentialsConnection;

        public SolroTiarkAimCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.SolroTiarkAimCredentialSettingsView"))
        {
        }

        private SolroTiarkAimCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // The widget fields stay unset until Autoconnect binds them, so the icon assignment
            // and LoadSettings must come after this call.
            builder.Autoconnect(this);
            this.Translate();

            this.credentialsConnection = credentialsConnection;
            // This is the same icon TogglePasswordVisibility sets when it masks the text, so the
            // icon and a masked entry start out matching.
            this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;

            LoadSettings();
        }

        /// <summary>
        /// Copies every widget into Credentials with no checks, so an empty box stores an empty
        /// string. It returns true in every case.
        /// </summary>
        public bool Save()
        {
            credentialsConnection.Credentials.SolroTiarkAimFolder = txtFolder.Text;
            credentialsConnection.Credentials.SolroTiarkAimObject = txtObject.Text;
            credentialsConnection.Credentials.SolroTiarkAimUrl = txtAppServerURL.Text;
            credentialsConnection.Credentials.SolroTiarkAimUsername = txtUsername.Text;
            credentialsConnection.Credentials.SolroTiarkAimApplicationId = txtApplicationID.Text;
            credentialsConnection.Credentials.SolroTiarkAimSafeName = txtSafeName.Text;
            credentialsConnection.Credentials.SolroTiarkAimWebServiceUrl = txtWebServiceURL.Text;
            credentialsConnection.Credentials.SolroTiarkAimUseMyAccountSettings = chkUseMyAccount.Active;
            // txtApplicationID is saved into both SolroTiarkAimApplicationId and
            // SolroTiarkAimSafeApplicationId, so both always hold the same text after Save.
            credentialsConnection.Credentials.SolroTiarkAimSafeApplicationId = this.txtApplicationID.Text;

            return true;
        }

        /// <summary>
        /// Reads in the same order that Save writes, except that the application ID box is set
        /// twice.
        /// </summary>
        private void LoadSettings()
        {
            this.txtFolder.Text = credentialsConnection.Credentials.SolroTiarkAimFolder;
            this.txtObject.Text = credentialsConnection.Credentials.SolroTiarkAimObject;
            this.txtAppServerURL.Text = credentialsConnection.Credentials.SolroTiarkAimUrl;
            this.txtUsername.Text = credentialsConnection.Credentials.SolroTiarkAimUsername;
            this.txtApplicationID.Text = credentialsConnection.Credentials.SolroTiarkAimApplicationId;
            this.txtSafeName.Text = credentialsConnection.Credentials.SolroTiarkAimSafeName;
            this.txtWebServiceURL.Text = credentialsConnection.Credentials.SolroTiarkAimWebServiceUrl;
            this.chkUseMyAccount.Active = credentialsConnection.Credentials.SolroTiarkAimUseMyAccountSettings;
            // This overwrites the value set from SolroTiarkAimApplicationId above, so the box shows
            // SolroTiarkAimSafeApplicationId.
            this.txtApplicationID.Text = credentialsConnection.Credentials.SolroTiarkAimSafeApplicationId;
        }

        /// <summary>
        /// The generated value goes into the application ID box, which Save then writes into both
        /// application ID fields.
        /// </summary>
        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            // A null result from the generator, such as a cancelled dialog, keeps the current
            // text.
            this.txtApplicationID.Text = UIManager.ShowPasswordGenerator() ?? this.txtApplicationID.Text;
        }

        /// <summary>
        /// While "use my account" is checked, the username box is disabled and cleared, so Save
        /// stores an empty username. Unchecking it does not bring the old name back.
        /// </summary>
        private void OnUseMyCredentials(object sender, System.EventArgs args)
        {
            this.txtUsername.Sensitive = !this.chkUseMyAccount.Active;
            this.txtUsername.Text = chkUseMyAccount.Active ? string.Empty : this.txtUsername.Text;
        }

        /// <summary>
        /// A Gtk Entry with Visibility false masks its text. Each call flips that flag and swaps
        /// the icon: masking shows RibbonViewSmall and unmasking shows RibbonLockSmall.
        /// </summary>
        private void TogglePasswordVisibility(object sender, System.EventArgs args)
        {
            if (this.txtApplicationID.Visibility)
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                this.txtApplicationID.Visibility = false;
            }
            else
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                this.txtApplicationID.Visibility = true;
            }
        }
    }
}
