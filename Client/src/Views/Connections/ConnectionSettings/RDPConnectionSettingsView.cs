using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// The page of an RDP entry: the host, its port and the user that RDPControl signs in with.
    /// Credentials chosen on the General page replace the user at opening.
    /// </summary>
    [EditorForTypeDescriptor(typeof(RDPConnectionTypeDescriptor))]
    public class RDPConnectionSettingsView : Box, ISettingPage
    {
        [Builder.Object] readonly Entry txtHost;
        [Builder.Object] readonly SpinButton spinPort;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtDomain;
        [Builder.Object] readonly Entry txtPassword;

        readonly Connection connection;

        public RDPConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.RDPConnectionSettingsView"))
        {
        }

        RDPConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            this.txtHost.Text = connection.Host ?? string.Empty;
            this.spinPort.Value = connection.HostPort > 0 ? connection.HostPort : 0;
            this.txtUsername.Text = connection.RDP.UserName ?? string.Empty;
            this.txtDomain.Text = connection.RDP.Domain ?? string.Empty;
            this.txtPassword.Text = connection.RDP.Password ?? string.Empty;
        }

        /// <summary>
        /// An empty host keeps the window open; a port of 0 keeps the usual RDP port.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrWhiteSpace(this.txtHost.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            this.connection.Host = this.txtHost.Text.Trim();
            this.connection.HostPort = this.spinPort.ValueAsInt;
            this.connection.RDP.UserName = this.txtUsername.Text;
            this.connection.RDP.Domain = this.txtDomain.Text;
            this.connection.RDP.Password = this.txtPassword.Text;
            return true;
        }
    }
}
