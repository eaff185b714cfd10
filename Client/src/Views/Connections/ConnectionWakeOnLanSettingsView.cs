/*
 * Lets the user edit a connection's Wake-on-LAN broadcast address and port, reading both from the
 * Connection when built and writing them back in Save. The port lives in the field port rather
 * than in a widget, so the two port handlers and Save all share it. The port button stays as laid
 * out when the port is the default and shows the number otherwise.
 */
using Gtk;
using System;
using Client.Interfaces;
using Client.Views.Connections;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;

namespace Client.Views.Connections
{
    public class ConnectionWakeOnLanSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Port treated as the default: while port equals it, the button shows a default label
        /// instead of a number.
        /// </summary>
        private const int DEFAULT_PORT = 7;

        [Builder.Object] private readonly Entry txtLanBroadcastIp;
        [Builder.Object] private readonly Button butPort;
        private readonly Connection connection;
        /// <summary>
        /// Current port choice; read from the connection when built, changed only by the two port
        /// handlers, and written back by Save.
        /// </summary>
        private int port;

        public ConnectionWakeOnLanSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionWakeOnLanSettingsView"))
        {
        }

        /// <summary>
        /// The widgets come from the builder and are only set after Autoconnect, so LoadSettings
        /// must run after it.
        /// </summary>
        private ConnectionWakeOnLanSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            LoadSettings();
        }

        /// <summary>
        /// Writes both values as they stand, with no check on the address text, and always reports
        /// success.
        /// </summary>
        public bool Save()
        {
            connection.WakeOnLANBroadcastIPAddress = txtLanBroadcastIp.Text;
            connection.WakeOnLANPort = port;

            return true;
        }

        private void LoadSettings()
        {
            txtLanBroadcastIp.Text = connection.WakeOnLANBroadcastIPAddress;
            port = connection.WakeOnLANPort;

            // For the default port the button keeps the label it was given by the layout and
            // translation.
            if (port != DEFAULT_PORT)
            {
                butPort.Label = port.ToString();
            }
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            var generatedPort = UIService.GeneratePort(new[] { port }, null);
            // A result of -1 keeps the current port, so the label is then just refreshed.
            port = generatedPort == -1 ? port : generatedPort;
            // At the default port the translated text for the button's name is put back; otherwise
            // the number is shown, e.g. 9 gives "9".
            butPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString();
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            var editor = new PortSelectionWindow(DEFAULT_PORT, port);
            var response = editor.Run();
            // Apply takes the port picked in the dialog and Accept resets to the dialog's default
            // port; any other response leaves port and label as they were.
            if (response == (int)Gtk.ResponseType.Apply)
            {
                port = editor.Port;
                butPort.Label = port == DEFAULT_PORT ? UIResources.lblDefault : editor.Port.ToString();
            }
            else if (response == (int)Gtk.ResponseType.Accept)
            {
                port = editor.DefaultPort;
                butPort.Label = UIResources.lblDefault;
            }
            // The dialog is destroyed on every path, whatever the response.
            editor.Destroy();
        }
    }
}
