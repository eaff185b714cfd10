using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// The page of a VNC entry: the host, its port, the VNC password and the user that
    /// ARDControl signs in with (its password is used instead of the VNC one when a user is
    /// named). Credentials chosen on the General page replace the user at opening.
    /// </summary>
    [EditorForTypeDescriptor(typeof(VNCConnectionTypeDescriptor))]
    public class VNCConnectionSettingsView : Box, ISettingPage
    {
        [Builder.Object] readonly Entry txtHost;
        [Builder.Object] readonly SpinButton spinPort;
        [Builder.Object] readonly Entry txtVncPassword;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtDomain;
        [Builder.Object] readonly Entry txtPassword;

        readonly Connection connection;

        public VNCConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.VNCConnectionSettingsView"))
        {
        }

        VNCConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.txtHost.Text = connection.VNC.Host ?? string.Empty;
            this.spinPort.Value = connection.VNC.Port > 0 ? connection.VNC.Port : 0;
            this.txtVncPassword.Text = connection.VNC.Password ?? string.Empty;
            this.txtUsername.Text = connection.VNC.MsUser ?? string.Empty;
            this.txtDomain.Text = connection.VNC.MsDomain ?? string.Empty;
            this.txtPassword.Text = connection.VNC.MsPassword ?? string.Empty;
        }

        /// <summary>
        /// An empty host keeps the window open; a port of 0 keeps the usual VNC port.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrWhiteSpace(this.txtHost.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            this.connection.VNC.Host = this.txtHost.Text.Trim();
            this.connection.VNC.Port = this.spinPort.ValueAsInt;
            this.connection.VNC.Password = this.txtVncPassword.Text;
            this.connection.VNC.MsUser = this.txtUsername.Text;
            this.connection.VNC.MsDomain = this.txtDomain.Text;
            this.connection.VNC.MsPassword = this.txtPassword.Text;
            return true;
        }
    }
}
