/*
 * Login dialog for a server data source, also used as an offline-security prompt and as an unlock
 * prompt. Callers set the public properties and must call SetControlStates before showing it. That
 * call copies the properties into the widgets and picks the logo, the title, the OK label and
 * whether the go-offline button is visible. OK copies the entries back into Username and Password.
 * A separate handler flips the password entry's visibility and swaps the image beside it to match.
 */
using System;
using Client.Controls;
using Client.Helpers;
using Client.Resources;
using Client.Views.Controls;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using PasswordValidator = Daldevel.RemoteDesktopManager.Managers.PasswordValidator;

namespace Client.Views.Login
{
    public class RDMSLoginView : BaseModalDialog
    {
        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;

        private bool showGoOffline;

        public RDMSLoginView() : this(BuilderHelper.CreateBuilder("Views.Login.RDMSLoginView"))
        {
        }

        private RDMSLoginView(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("RDMSLoginWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // This is the same image TogglePasswordVisibility uses while the text is hidden.
            imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
        }

        public bool CanChangeUser { get; set; }

        public bool IsOfflinePrompt { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The stored flag alone is not enough. The getter also asks OfflineManager whether offline
        /// mode is available for the current data source, with informUser set, and every read
        /// repeats that check.
        /// </summary>
        public bool ShowGoOffline
        {
            get => this.showGoOffline &&
                   OfflineManager.OfflineModeAvailable(DataSourceManager.DataSource, informUser: true);
            set => this.showGoOffline = value;
        }
        
        public bool UnlockMode { get; set; }

        public void SetControlStates()
        {
            // Unlock mode always hides go-offline. For example, ShowGoOffline true with UnlockMode
            // true still gives a hidden button.
            this.butGoOffline.Visible = this.ShowGoOffline && !this.UnlockMode;
            this.butOk.Label = this.UnlockMode ? UIResources.butUnlock : UIResources.butOk;
            this.txtUsername.Text = this.Username;
            // When CanChangeUser is false, the username shown is locked, and OK returns it
            // unchanged.
            this.txtUsername.Sensitive = this.CanChangeUser;
            this.txtPassword.Text = this.Password;

            this.imgLogo.Pixbuf = this.IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceSOLROTIALarge;
            this.lblTitle.Text = this.IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmRDMSLogin_WizardTitle;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The username is read even when its entry is locked, so a preset username comes back
            // as it was.
            this.Username = this.txtUsername.Text;
            this.Password = this.txtPassword.Text;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // The image is picked from the new visibility, so it stays in step after any number of
            // clicks.
            this.txtPassword.Visibility = !this.txtPassword.Visibility;
            
            this.imgShowPassword.Pixbuf = this.txtPassword.Visibility ? ImageResources.RibbonViewPasswordSmall : ImageResources.RibbonViewSmall;
        }
        
    }
}
