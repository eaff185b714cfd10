/*
 * Shows the expiration date of a Connection's MetaInformation as yyyy-MM-dd text behind a check
 * box. Save parses that text only when the check box is on. It stores the date, or null when the
 * check box is off, and refuses text that does not parse.
 */
using System;
using System.Globalization;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Password management page of an entry: the date its credentials expire on, if they do
    /// (the entry then shows as expired once it has passed).
    /// </summary>
    public class ConnectionPasswordManagementSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// The same fixed format is used for display and for parsing, so a date written by the
        /// constructor always parses back.
        /// </summary>
        private const string DATE_FORMAT = "yyyy-MM-dd";

        [Builder.Object] private readonly CheckButton chkExpires;
        [Builder.Object] private readonly Entry txtExpiration;

        private readonly Connection connection;

        public ConnectionPasswordManagementSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionPasswordManagementSettingsView"))
        {
        }

        private ConnectionPasswordManagementSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            var expiration = connection.MetaInformation?.Expiration;
            // The invariant culture keeps the text independent of the user's locale.
            this.txtExpiration.Text = expiration?.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) ?? string.Empty;
            this.chkExpires.Active = expiration != null;
        }

        /// <summary>
        /// Refuses a date it can't read while the entry expires, telling the user.
        /// </summary>
        public bool Save()
        {
            DateTime? expiration = null;
            // With the check box off, the expiration becomes null whatever the text box holds.
            if (this.chkExpires.Active)
            {
                // The trimmed text must match the format exactly; the message shows the untrimmed
                // text.
                if (!DateTime.TryParseExact(this.txtExpiration.Text.Trim(), DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    UIService.ShowValidationMessage(string.Format(MsgResources.TheDateXIsNotValid, this.txtExpiration.Text));
                    return false;
                }

                expiration = date;
            }

            this.connection.MetaInformation = this.connection.MetaInformation ?? new ConnectionMetaInformation();
            this.connection.MetaInformation.Expiration = expiration;
            return true;
        }

        private void OnExpiresToggled(object sender, EventArgs args)
        {
            // The text box can be edited only while the check box is on.
            this.txtExpiration.Sensitive = this.chkExpires.Active;
        }
    }
}
