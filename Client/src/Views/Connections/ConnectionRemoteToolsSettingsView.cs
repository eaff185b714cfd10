/*
 * Edits a Connection's RemoteCommand: its mode from a combo box, plus a custom server host and
 * port. OnModeChanged enables the server fields only for the CustomProxyServer mode. The
 * constructor calls it once to match the loaded mode. Save creates the RemoteCommand if it is
 * missing and stores all three values whatever the mode.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Remote tools page of an entry: where its remote commands run, and the remote management
    /// server they go through when it is one of the entry's own.
    /// </summary>
    public class ConnectionRemoteToolsSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// The model column that holds the enum value, as read by CurrentMode.
        /// </summary>
        private const int COLUMN_VALUE = 1;

        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly Label lblProxyServer;
        [Builder.Object] private readonly Entry txtProxyServerHost;
        [Builder.Object] private readonly Label lblProxyServerPort;
        [Builder.Object] private readonly SpinButton spinProxyServerPort;

        private readonly Connection connection;

        public ConnectionRemoteToolsSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionRemoteToolsSettingsView"))
        {
        }

        private ConnectionRemoteToolsSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            // A temporary object supplies default values for display when the entry has no
            // RemoteCommand. It is not attached to the connection.
            var remoteCommand = connection.RemoteCommand ?? new RemoteCommandConnection();
            this.txtProxyServerHost.Text = remoteCommand.CustomProxyServerHost ?? string.Empty;
            this.spinProxyServerPort.Value = remoteCommand.CustomProxyServerPort;
            this.cbMode.PopulateLocalized<RemoteCommandMode>(value => value == remoteCommand.Mode);
            // The handler is called once so that the fields' sensitivity matches the mode just
            // loaded.
            this.OnModeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no active row this gives NotDefined, which also disables the server fields.
        /// </summary>
        private RemoteCommandMode CurrentMode => this.cbMode.GetActiveIter(out var iter) ? (RemoteCommandMode)this.cbMode.Model.GetValue(iter, COLUMN_VALUE) : RemoteCommandMode.NotDefined;

        public bool Save()
        {
            this.connection.RemoteCommand = this.connection.RemoteCommand ?? new RemoteCommandConnection();
            this.connection.RemoteCommand.Mode = this.CurrentMode;
            // The host and port are saved even when another mode is chosen, so switching back
            // later keeps them.
            this.connection.RemoteCommand.CustomProxyServerHost = this.txtProxyServerHost.Text.Trim();
            this.connection.RemoteCommand.CustomProxyServerPort = this.spinProxyServerPort.ValueAsInt;
            return true;
        }

        /// <summary>
        /// The server fields apply to the custom server only.
        /// </summary>
        private void OnModeChanged(object sender, EventArgs args)
        {
            var custom = this.CurrentMode == RemoteCommandMode.CustomProxyServer;
            this.lblProxyServer.Sensitive = this.txtProxyServerHost.Sensitive = custom;
            this.lblProxyServerPort.Sensitive = this.spinProxyServerPort.Sensitive = custom;
        }
    }
}
