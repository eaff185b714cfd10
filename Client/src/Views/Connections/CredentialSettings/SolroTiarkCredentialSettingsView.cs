/*
 * Edits a connection's SolroTiark credential settings: API version, authentication mode, domain
 * search method and field, service URL, virtual directory, login details and the chosen account.
 * LoadSettings fills the widgets from Credentials at construction, and CommitChanges copies them
 * back, both from Save and before browsing. OnBrowseAccounts logs in with the committed values,
 * fetches the safes, lets the user pick an account and logs off in a finally block once a token
 * exists. The accountID field carries the picked ID between these steps, and the other handlers
 * only change widget visibility and sensitivity.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using System;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(SolroTiarkCredentialResolverConnectionTypeDescriptor))]
    public class SolroTiarkCredentialSettingsView : Notebook, ISettingPage
    {
        #region Widgets
        [Builder.Object] private readonly Button butHidePassword;
        [Builder.Object] private readonly Button butBrowsAccounts;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptWithList;
        [Builder.Object] private readonly ComboBox cbDomainSearchMethod;
        [Builder.Object] private readonly ComboBox cbDomainField;
        [Builder.Object] private readonly ComboBox cbVersion;
        [Builder.Object] private readonly ComboBox cbAuthenticationMode;
        [Builder.Object] private readonly Entry txtCustomDomainField;
        [Builder.Object] private readonly Entry txtWebServiceURL;
        [Builder.Object] private readonly Entry txtVirtualDirectory;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtAccount;
        [Builder.Object] private readonly Gtk.Image imgShowPassword;
        [Builder.Object] private readonly Label lblAuthenticationMode;
        [Builder.Object] private readonly Stack stackSettings;
        #endregion

        /// <summary>
        /// CommitChanges writes straight into these Credentials, so values committed before a
        /// failed or cancelled browse stay in them.
        /// </summary>
        private readonly Connection credentialsConnection;
        /// <summary>
        /// Holds the account ID, which no widget shows: loaded in LoadSettings, replaced after a
        /// pick in OnBrowseAccounts and written back by CommitChanges.
        /// </summary>
        private string accountID;

        public SolroTiarkCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.SolroTiarkCredentialSettingsView"))
        {
        }

        private SolroTiarkCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.credentialsConnection = credentialsConnection;
            this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;

            LoadSettings();
        }

        public bool Save()
        {
            // This reads the stored flag before CommitChanges runs, so clearing the safe name
            // depends on the value last committed, not on the check box as it is now.
            if (credentialsConnection.Credentials.SolroTiarkAlwaysPromptWithList)
            {
                credentialsConnection.Credentials.SolroTiarkSafeName = string.Empty;
            }

            return CommitChanges();
        }

        /// <summary>
        /// Shared by Save and OnBrowseAccounts; a false result means a combo had no active item.
        /// </summary>
        private bool CommitChanges()
        {
            // Each combo is checked in turn; on a false return the combo values already written
            // stay in Credentials, and no text or check box value is written.
            if (!this.cbDomainSearchMethod.GetActiveIter(out var providerIter))
            {
                return false;
            }

            credentialsConnection.Credentials.SolroTiarkDomainSearchMethod = (SolroTiarkDomainSearchMethod)this.cbDomainSearchMethod.Model.GetValue(providerIter, 1);

            if (!this.cbDomainField.GetActiveIter(out providerIter))
            {
                return false;
            }

            credentialsConnection.Credentials.SolroTiarkDomainField = (SolroTiarkDomainField)this.cbDomainField.Model.GetValue(providerIter, 1);

            if (!this.cbVersion.GetActiveIter(out providerIter))
            {
                return false;
            }

            credentialsConnection.Credentials.SolroTiarkApiVersion = (SolroTiarkApiVersion)this.cbVersion.Model.GetValue(providerIter, 1);

            // Returns false when no authentication mode is selected, so the line after this
            // only reads the value through an iterator that GetActiveIter has set.
            if (!this.cbAuthenticationMode.GetActiveIter(out providerIter))
            {
                return false;
            }
            credentialsConnection.Credentials.SolroTiarkAuthenticationMode = (SolroTiarkAuthenticationMode)this.cbAuthenticationMode.Model.GetValue(providerIter, 1);

            // Reached only when all four combos have an active item.
            credentialsConnection.Credentials.SolroTiarkUrl = this.txtWebServiceURL.Text;
            credentialsConnection.Credentials.SolroTiarkVirtualDirectoryName = this.txtVirtualDirectory.Text;
            credentialsConnection.Credentials.SolroTiarkUseMyAccountSettings = this.chkUseMyAccount.Active;
            credentialsConnection.Credentials.SolroTiarkUsername = this.txtUsername.Text;
            credentialsConnection.Credentials.SolroTiarkPassword = this.txtPassword.Text;
            credentialsConnection.Credentials.SolroTiarkAccountID = this.accountID;
            credentialsConnection.Credentials.SolroTiarkKeywords = this.txtAccount.Text;
            credentialsConnection.Credentials.SolroTiarkAlwaysPromptWithList = this.chkAlwaysPromptWithList.Active;

            return true;
        }

        /// <summary>
        /// Each combo predicate compares values with the stored enum, text and check widgets are
        /// set directly, and accountID is taken from Credentials because no widget shows it.
        /// </summary>
        private void LoadSettings()
        {
            this.cbDomainSearchMethod.PopulateLocalized<SolroTiarkDomainSearchMethod>(v => v == credentialsConnection.Credentials.SolroTiarkDomainSearchMethod);
            this.cbDomainField.PopulateLocalized<SolroTiarkDomainField>(v => v == credentialsConnection.Credentials.SolroTiarkDomainField);
            this.cbVersion.PopulateLocalized<SolroTiarkApiVersion>(v => v == credentialsConnection.Credentials.SolroTiarkApiVersion);
            this.cbAuthenticationMode.PopulateLocalized<SolroTiarkAuthenticationMode>(v => v == credentialsConnection.Credentials.SolroTiarkAuthenticationMode);
            this.txtWebServiceURL.Text = credentialsConnection.Credentials.SolroTiarkUrl;
            this.txtVirtualDirectory.Text = credentialsConnection.Credentials.SolroTiarkVirtualDirectoryName;
            this.chkUseMyAccount.Active = credentialsConnection.Credentials.SolroTiarkUseMyAccountSettings;
            this.txtUsername.Text = credentialsConnection.Credentials.SolroTiarkUsername;
            this.txtPassword.Text = credentialsConnection.Credentials.SolroTiarkPassword;
            this.txtAccount.Text = credentialsConnection.Credentials.SolroTiarkKeywords;
            this.accountID = credentialsConnection.Credentials.SolroTiarkAccountID;
            this.chkAlwaysPromptWithList.Active = credentialsConnection.Credentials.SolroTiarkAlwaysPromptWithList;
        }

        private void OnBrowseAccounts(object sender, EventArgs args)
        {
            // Committing first makes the login below use what is on screen now; if a combo has no
            // active item the handler returns without any message.
            if (!CommitChanges())
            {
                return;
            }

            string username, password;

            // With UseMyAccountSettings set, the user-level credentials are used; when their
            // username is empty the my-account window opens first, and any response but OK ends
            // the browse.
            if (credentialsConnection.Credentials.SolroTiarkUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(DataSourceManager.UserSettings.SolroTiarkUsername))
                {
                    using (var win = new SolroTiarkMyAccountSettingsWindow())
                    {
                        if (win.Run() != (int)ResponseType.Ok)
                        {
                            win.Destroy();
                            return;
                        }

                        win.Destroy();
                    }
                }

                // Read after the window has closed, so any values it stored are the ones used.
                username = DataSourceManager.UserSettings.SolroTiarkUsername;
                password = DataSourceManager.UserSettings.SolroTiarkPassword;
            }
            else
            {
                username = credentialsConnection.Credentials.SolroTiarkUsername;
                password = credentialsConnection.Credentials.SolroTiarkPassword;
            }

            // An empty virtual directory falls back to "PasswordVault". Only v10 honours the
            // chosen authentication mode; every other version logs in with SolroTiark mode.
            var applicationName = !string.IsNullOrEmpty(credentialsConnection.Credentials.SolroTiarkVirtualDirectoryName) ? credentialsConnection.Credentials.SolroTiarkVirtualDirectoryName : "PasswordVault";
            // Version and applicationName are set before the try so the finally block can pass
            // them to Logoff.
            var version = credentialsConnection.Credentials.SolroTiarkApiVersion;
            var authType = version == SolroTiarkApiVersion.v10 ? credentialsConnection.Credentials.SolroTiarkAuthenticationMode : SolroTiarkAuthenticationMode.SolroTiark;

            // Starts null so the finally block can tell whether Login returned a token; if Login
            // throws, no logoff is attempted and the exception leaves the handler.
            string sessionToken = null;

            try
            {
                sessionToken = SolroTiarkManager.Login(credentialsConnection.Credentials.SolroTiarkUrl, applicationName, version, authType, username, password);
                if (string.IsNullOrEmpty(sessionToken))
                {
                    UIManager.ShowErrorMessage(MsgResources.SolroTiarkUnableToConnectToServer);
                    return;
                }

                var safes = SolroTiarkManager.GetSafes(credentialsConnection.Credentials.SolroTiarkUrl, applicationName, sessionToken);
                // A null result and an empty array are both reported as no safe found.
                if (safes == null || safes.Length < 1)
                {
                    UIManager.ShowErrorMessage(MsgResources.SolroTiarkNoSafeCouldBeFound);
                    return;
                }

                // The window gets the safes, the connection details, the open session token and
                // the stored AccountID; the session stays open while it runs because logoff
                // happens only in the finally block.
                using (var win = new SelectSolroTiarkAccountWindow(safes, credentialsConnection.Credentials.SolroTiarkUrl, applicationName, sessionToken, credentialsConnection.Credentials.SolroTiarkAccountID))
                {
                    if (win.Run() != (int) ResponseType.Ok)
                    {
                        win.Destroy();
                        return;
                    }

                    var selectedAccount = win.SelectedAccount;
                    win.Destroy();

                    // An OK response with no selection leaves credentials and widgets unchanged.
                    if (selectedAccount == null)
                    {
                        return;
                    }

                    // Both Credentials and the widget and accountID are updated, so a later
                    // CommitChanges writes the picked account back rather than the previous one.
                    credentialsConnection.Credentials.SolroTiarkKeywords = selectedAccount.Name;
                    credentialsConnection.Credentials.SolroTiarkAccountID = selectedAccount.ID;
                    this.txtAccount.Text = selectedAccount.Name;
                    this.accountID = selectedAccount.ID;
                }
            }
            finally
            {
                if (sessionToken != null)
                {
                    SolroTiarkManager.Logoff(credentialsConnection.Credentials.SolroTiarkUrl, applicationName, version, sessionToken);
                }
            }
        }

        private void OnVersionChanged(object sender, System.EventArgs args)
        {
            if (!this.cbVersion.GetActiveIter(out var iter))
            {
                return;
            }

            var apiVersion = (SolroTiarkApiVersion)this.cbVersion.Model.GetValue(iter, 1);
            // The authentication mode widgets are shown only for v10.
            this.lblAuthenticationMode.Visible = this.cbAuthenticationMode.Visible = apiVersion == SolroTiarkApiVersion.v10;
        }

        private void OnAlwaysPromptListChanged(object sender, System.EventArgs args)
        {
            // While the list is prompted every time, choosing a fixed account is turned off.
            this.butBrowsAccounts.Sensitive = !this.chkAlwaysPromptWithList.Active;
        }

        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            // A null result from the generator keeps the current password.
            this.txtPassword.Text = UIManager.ShowPasswordGenerator() ?? this.txtPassword.Text;
        }

        private void OnUseMyCredentials(object sender, System.EventArgs args)
        {
            // Only sensitivity changes; CommitChanges still copies the username and password text
            // when the own account is used.
            this.txtUsername.Sensitive = this.txtPassword.Sensitive = !this.chkUseMyAccount.Active;
        }

        private void OnDomainFieldChanged(object sender, System.EventArgs args)
        {
            if (!this.cbDomainField.GetActiveIter(out var iter))
            {
                return;
            }

            var fieldType = (SolroTiarkDomainField)this.cbDomainField.Model.GetValue(iter, 1);
            // Unlike OnDomainSearchMethodChanged, this ignores the search method, so a field
            // change can show the custom box while the method is not Field.
            this.txtCustomDomainField.Visible = fieldType == SolroTiarkDomainField.SolroTiarkField;
        }

        /// <summary>
        /// The domain field applies only to the Field search method. The custom field box is shown
        /// only when that method is combined with the SolroTiarkField field type.
        /// </summary>
        private void OnDomainSearchMethodChanged(object sender, System.EventArgs args)
        {
            if (!this.cbDomainSearchMethod.GetActiveIter(out var iter))
            {
                return;
            }

            var method = (SolroTiarkDomainSearchMethod)this.cbDomainSearchMethod.Model.GetValue(iter, 1);

            this.cbDomainField.Sensitive = method == SolroTiarkDomainSearchMethod.Field;

            // With no active field the custom box keeps its current visibility.
            if (!this.cbDomainField.GetActiveIter(out iter))
            {
                return;
            }

            var fieldType = (SolroTiarkDomainField) this.cbDomainField.Model.GetValue(iter, 1);
            this.txtCustomDomainField.Visible = method == SolroTiarkDomainSearchMethod.Field && fieldType == SolroTiarkDomainField.SolroTiarkField;

        }

        /// <summary>
        /// Entry.Visibility false masks the password; the icon becomes the view image while masked
        /// and the lock image while shown.
        /// </summary>
        private void TogglePasswordVisibility(object sender, System.EventArgs args)
        {
            if (this.txtPassword.Visibility)
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                this.txtPassword.Visibility = false;
            }
            else
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                this.txtPassword.Visibility = true;
            }
        }
    }
}
