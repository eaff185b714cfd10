using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// User interface page of an entry: the library image it shows instead of its type's icon
    /// (none keeps the type's icon).
    /// </summary>
    public class ConnectionUserInterfaceSettingsView : Grid, ISettingPage
    {
        [Builder.Object] private readonly Entry txtImageName;

        private readonly Connection connection;

        public ConnectionUserInterfaceSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionUserInterfaceSettingsView"))
        {
        }

        private ConnectionUserInterfaceSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.txtImageName.Text = connection.ImageName ?? string.Empty;
        }

        public bool Save()
        {
            this.connection.ImageName = this.txtImageName.Text.Trim();
            return true;
        }
    }
}
