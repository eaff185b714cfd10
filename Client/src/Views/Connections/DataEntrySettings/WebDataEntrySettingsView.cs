/*
 * Edits a web data entry: its address and sign-in fields through Save, and three more sets of
 * settings through modal windows. The constructor and Save move only the address, user name,
 * domain and password between the widgets and connection.DataEntry. The three handlers each open a
 * window, run it and always destroy it. The equivalent addresses window and the advanced settings
 * window write to the connection as soon as they close with OK, without waiting for Save. The
 * security questions window is only handed the connection.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    /// <summary>
    /// The page of a web data entry: its address, the user, domain and password it signs in
    /// with, and the windows of its security questions, of its auto-fill settings and of its
    /// equivalent addresses, which write to the entry on their OK. The auto-fill browser is kept as the entry's sub-type.
    /// </summary>
    [EditorForTypeDescriptor(typeof(DataEntryWebConnectionTypeDescriptor))]
    public class WebDataEntrySettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtUrl;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPassword;

        private readonly Connection connection;

        public WebDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.WebDataEntrySettingsView"))
        {
        }

        private WebDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.connection = connection;
            this.txtUrl.Text = connection.DataEntry.Url ?? string.Empty;
            this.txtUsername.Text = connection.DataEntry.WebUserName ?? string.Empty;
            this.txtDomain.Text = connection.DataEntry.WebDomain ?? string.Empty;
            this.txtPassword.Text = connection.DataEntry.WebPassword ?? string.Empty;
        }

        public bool Save()
        {
            // Only the address is trimmed; the user name, domain and password are kept with any
            // spaces typed.
            this.connection.DataEntry.Url = this.txtUrl.Text.Trim();
            this.connection.DataEntry.WebUserName = this.txtUsername.Text;
            this.connection.DataEntry.WebDomain = this.txtDomain.Text;
            this.connection.DataEntry.WebPassword = this.txtPassword.Text;
            return true;
        }

        private void OnSecurityQuestions(object sender, EventArgs args)
        {
            // Any change this window makes goes through the connection passed in; its response is
            // not checked here.
            var window = new WebDataEntrySecurityQuestionsWindow(this.connection);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnEquivalentUrls(object sender, EventArgs args)
        {
            // A null list is shown as an empty array, and the list is replaced only on OK, so
            // cancelling keeps a null list null.
            var window = new EquivalentUrlsWindow(this.connection.DataEntry.EquivalentUrlItems ?? new EquivalentUrlItem[0]);
            try
            {
                if ((ResponseType)window.Run() == ResponseType.Ok)
                {
                    this.connection.DataEntry.EquivalentUrlItems = window.EquivalentUrlItems;
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnAdvancedSettings(object sender, EventArgs args)
        {
            var web = this.connection.Web;
            // Null control IDs are shown as empty text, and after OK they come back as empty
            // strings rather than null.
            var window = new WebDataEntryAdvancedSettingsWindow(web.CustomControlItems)
            {
                FormID = web.FormId ?? string.Empty,
                Username = web.UserNameControlId ?? string.Empty,
                Domain = web.DomainControlId ?? string.Empty,
                Password = web.PasswordControlId ?? string.Empty,
                OneTimePassword = web.OTPControlId ?? string.Empty,
                Submit = web.SubmitControlId ?? string.Empty
            };
            // ConnectionSubType holds the browser's enum name; when it does not parse, as with an
            // empty sub-type, the window keeps its own default browser.
            if (Enum.TryParse(this.connection.ConnectionSubType, out WebBrowserApplication browser))
            {
                window.WebBrowser = browser;
            }

            try
            {
                if ((ResponseType)window.Run() == ResponseType.Ok)
                {
                    // On OK the browser is written back by name, so a sub-type that failed to
                    // parse is replaced by the window's choice.
                    this.connection.ConnectionSubType = window.WebBrowser.ToString();
                    web.FormId = window.FormID;
                    web.UserNameControlId = window.Username;
                    web.DomainControlId = window.Domain;
                    web.PasswordControlId = window.Password;
                    web.OTPControlId = window.OneTimePassword;
                    web.SubmitControlId = window.Submit;
                    web.CustomControlItems = window.CustomControlItems;
                }
            }
            finally
            {
                window.Destroy();
            }
        }
    }
}
