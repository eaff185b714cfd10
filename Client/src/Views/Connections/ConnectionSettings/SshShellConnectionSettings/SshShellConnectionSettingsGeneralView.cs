using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// General tab of the SSH shell settings: the host, its port and the credentials, written
    /// through the entry's type descriptor.
    /// </summary>
    public class SshShellConnectionSettingsGeneralView : BaseSshShellConnectionSettingsView
    {
        [Builder.Object]
        readonly Entry txtHost;
        [Builder.Object]
        readonly SpinButton spinPort;
        [Builder.Object]
        readonly Entry txtUsername;
        [Builder.Object]
        readonly Entry txtPassword;

        public SshShellConnectionSettingsGeneralView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGeneralView"))
        {
        }

        SshShellConnectionSettingsGeneralView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.txtHost.Text = connection.Host ?? string.Empty;
            this.spinPort.Value = connection.HostPort > 0 ? connection.HostPort : 0;
            this.txtUsername.Text = connection.HostUserName ?? string.Empty;
            this.txtPassword.Text = connection.HostPassword ?? string.Empty;
        }

        /// <summary>
        /// The host is written as typed, trimmed; a port of 0 keeps the usual SSH port.
        /// </summary>
        public override bool Save(Connection connection)
        {
            connection.Host = this.txtHost.Text.Trim();
            connection.HostPort = this.spinPort.ValueAsInt;
            connection.HostUserName = this.txtUsername.Text;
            connection.HostPassword = this.txtPassword.Text;
            return true;
        }
    }
}
