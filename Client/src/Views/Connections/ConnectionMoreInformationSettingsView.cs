/*
 * Edits a Connection's Description and the Keywords in its MetaInformation. Save always succeeds
 * and creates the MetaInformation if the entry has none.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Description page of an entry: its description (as plain text) and the keywords the search
    /// finds it by.
    /// </summary>
    public class ConnectionMoreInformationSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly TextView txtDescription;
        [Builder.Object] private readonly Entry txtKeywords;

        private readonly Connection connection;

        public ConnectionMoreInformationSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionMoreInformationSettingsView"))
        {
        }

        private ConnectionMoreInformationSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.txtDescription.Buffer.Text = connection.Description ?? string.Empty;
            this.txtKeywords.Text = connection.MetaInformation?.Keywords ?? string.Empty;
        }

        public bool Save()
        {
            // The description is stored exactly as typed, line breaks included. The keywords are
            // trimmed.
            this.connection.Description = this.txtDescription.Buffer.Text;
            this.connection.MetaInformation = this.connection.MetaInformation ?? new ConnectionMetaInformation();
            this.connection.MetaInformation.Keywords = this.txtKeywords.Text.Trim();
            return true;
        }
    }
}
