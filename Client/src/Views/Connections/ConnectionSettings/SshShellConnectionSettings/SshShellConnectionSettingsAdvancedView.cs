/*
 * Shows and saves a connection's terminal keep-alive interval and character set. The public
 * constructor loads the view's UI by resource name and hands the builder to the private one. That
 * constructor passes its MainWidget to the base and binds the fields, and Save copies the widget
 * values back onto connection.Terminal.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Advanced tab of the SSH shell settings: the keep-alive interval and the terminal's
    /// character set.
    /// </summary>
    public class SshShellConnectionSettingsAdvancedView : BaseSshShellConnectionSettingsView
    {
        [Builder.Object]
        readonly SpinButton spinKeepAliveInterval;
        [Builder.Object]
        readonly Entry txtEncoding;

        public SshShellConnectionSettingsAdvancedView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsAdvancedView"))
        {
        }

        /// <summary>
        /// This is split from the public constructor so that one builder feeds both the base call
        /// and Autoconnect, which must bind the fields before they are read or set.
        /// </summary>
        SshShellConnectionSettingsAdvancedView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.spinKeepAliveInterval.Value = connection.Terminal.KeepAliveInterval;
            this.txtEncoding.Text = connection.Terminal.Encoding ?? string.Empty;
        }

        /// <summary>
        /// An empty encoding keeps the terminal's usual one (UTF-8).
        /// </summary>
        public override bool Save(Connection connection)
        {
            connection.Terminal.KeepAliveInterval = this.spinKeepAliveInterval.ValueAsInt;
            // Blank or whitespace-only text becomes "UTF-8", and any other text is trimmed, so "
            // latin1 " is stored as "latin1".
            connection.Terminal.Encoding = string.IsNullOrWhiteSpace(this.txtEncoding.Text) ? "UTF-8" : this.txtEncoding.Text.Trim();
            return true;
        }
    }
}
