/*
 * Edits the Website value of a Connection's MetaInformation in one text box. Save creates the
 * MetaInformation object if it is missing.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Home page of an entry: the web site of the computer or service it stands for.
    /// </summary>
    public class ConnectionHomePageSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtWebsite;

        private readonly Connection connection;

        public ConnectionHomePageSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionHomePageSettingsView"))
        {
        }

        private ConnectionHomePageSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            // An entry with no MetaInformation shows an empty box.
            this.txtWebsite.Text = connection.MetaInformation?.Website ?? string.Empty;
        }

        public bool Save()
        {
            this.connection.MetaInformation = this.connection.MetaInformation ?? new ConnectionMetaInformation();
            // Surrounding spaces are trimmed, so a box holding only spaces stores an empty string.
            this.connection.MetaInformation.Website = this.txtWebsite.Text.Trim();
            return true;
        }
    }
}
