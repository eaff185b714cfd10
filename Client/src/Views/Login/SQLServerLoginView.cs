/*
 * Login prompt for the data source of SQLServerLoginView. The public constructor stores the values
 * passed in and fills the widgets at once through SetControlStates. A username, database or
 * password that arrives filled is shown read-only, unless the username is marked editable. OK
 * copies username, password and database back and sets Cancel to false. Domain, integratedSecurity
 * and RememberCredentials are only stored and are not placed in any widget by SetControlStates.
 */
using System;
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
    public class SQLServerLoginView : BaseModalDialog
    {
        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtDatabase;
        
        private bool showGoOffline;

        /// <summary>
        /// The private constructor runs first, so widgets are bound before the properties are set
        /// and SetControlStates runs last. RememberCredentials takes the rememberCredentialsVisible
        /// argument unchanged.
        /// </summary>
        public SQLServerLoginView(string userName, bool userNameEditable, string database, string domain,
            bool integratedSecurity, bool isOfflinePrompt, bool isUnlockMode, bool rememberCredentialsVisible) : this(BuilderHelper.CreateBuilder("Views.Login.SQLServerLoginView"))
        {
            this.RememberCredentials = rememberCredentialsVisible;
            this.UserName = userName;
            this.UserNameEditable = userNameEditable;
            this.database = database;
            this.Domain = domain;
            this.integratedSecurity = integratedSecurity;
            this.IsOfflinePrompt = isOfflinePrompt;
            this.isUnlockMode = isUnlockMode;
            this.SetControlStates();
        }

        private SQLServerLoginView(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        private bool CanChangeUser { get; set; }

        private bool UserNameEditable { get; set; }

        private bool integratedSecurity { get; set; }
        private bool isUnlockMode { get; set; }

        private bool IsOfflinePrompt { get; set; }
        
        public bool Cancel { get; private set; }
        public string Domain { get; private set; }

        public string database { get; private set; }

        public string Password { get; private set; }

        public bool RememberCredentials { get; private set; }

        public string UserName { get; private set; }

        private void SetControlStates()
        {
            this.txtUsername.Text = this.UserName;
            this.txtDatabase.Text = this.database;
            // Password is still null at this point, since only OnOk sets it. The password entry
            // therefore starts empty and editable.
            this.txtPassword.Text = this.Password;
            // A username that is already supplied is shown read-only unless it is marked editable,
            // and a supplied database or password below is shown read-only.
            this.txtUsername.Sensitive = this.UserNameEditable || string.IsNullOrEmpty(this.UserName);
            // For example, database "Inventory" shows locked, while null or "" leaves the entry
            // editable.
            this.txtDatabase.Sensitive = string.IsNullOrEmpty(this.database);
            this.txtPassword.Sensitive = string.IsNullOrEmpty(this.Password);

            this.imgLogo.Pixbuf = this.IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceSOLROTIALarge;
            this.lblTitle.Text = this.IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmRDMSLogin_WizardTitle;

            this.imgLogo.Pixbuf = this.IsOfflinePrompt ? 
                ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceSQLServerLarge;
            this.lblTitle.Text = this.IsOfflinePrompt ?UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmSQLServerLogin_WizardTitle;
            
            // The window title follows the same choice between offline and normal as the label.
            this.Title = this.IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmSQLServerLogin_WizardTitle;
        }

        /// <summary>
        /// Cancel is set and the fields are not cleared; callers may check Cancel or the
        /// response.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            this.Cancel = true;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Values are read even from locked entries, so supplied values come back unchanged.
            this.UserName = this.txtUsername.Text;
            this.Password = this.txtPassword.Text;
            this.database = this.txtDatabase.Text;
            // Reset to false so that a dialog shown again after a cancel reports success.
            this.Cancel = false;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }  
    }
}
