using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// The page of a Web Browser entry: its URL, from which the type reads the host and port.
    /// </summary>
    [EditorForTypeDescriptor(typeof(WebBrowserConnectionTypeDescriptor))]
    public class WebBrowserConnectionSettingsView : Box, ISettingPage
    {
        [Builder.Object] readonly Entry txtUrl;

        readonly Connection connection;

        public WebBrowserConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.WebBrowserConnectionSettingsView"))
        {
        }

        WebBrowserConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.txtUrl.Text = connection.WebBrowserUrlMain;
        }

        /// <summary>
        /// An empty URL keeps the window open; the type takes the text as a host (SetHost), so a
        /// URL typed without its scheme gets one.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrWhiteSpace(this.txtUrl.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheUrlIsRequired);
                return false;
            }

            this.connection.Host = this.txtUrl.Text.Trim();
            return true;
        }
    }
}
