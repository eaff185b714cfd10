/*
 * Edits the gateway host, port, user name and password of a shell connection's terminal settings.
 * The constructor reads them from connection.Terminal into the widgets and turns null text into
 * empty fields. Save writes them back without any validation and always returns true.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Gateway tab of the SSH shell settings: the SSH server the session goes through to reach
    /// the host (none while its host is empty).
    /// </summary>
    public class SshShellConnectionSettingsGatewayView : BaseSshShellConnectionSettingsView
    {
        [Builder.Object]
        readonly Entry txtGatewayHost;
        [Builder.Object]
        readonly SpinButton spinGatewayPort;
        [Builder.Object]
        readonly Entry txtGatewayUsername;
        [Builder.Object]
        readonly Entry txtGatewayPassword;

        public SshShellConnectionSettingsGatewayView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGatewayView"))
        {
        }

        SshShellConnectionSettingsGatewayView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.txtGatewayHost.Text = connection.Terminal.GatewayHost ?? string.Empty;
            // The spin button keeps its value within its adjustment's range, so a stored port
            // outside that range is shown clamped and saved that way.
            this.spinGatewayPort.Value = connection.Terminal.GatewayHostPort;
            this.txtGatewayUsername.Text = connection.Terminal.GatewayUsername ?? string.Empty;
            this.txtGatewayPassword.Text = connection.Terminal.GatewayPassword ?? string.Empty;
        }

        public override bool Save(Connection connection)
        {
            // Only the host is trimmed, so a host made of spaces is saved as empty; the user name
            // and password keep any spaces typed.
            connection.Terminal.GatewayHost = this.txtGatewayHost.Text.Trim();
            connection.Terminal.GatewayHostPort = this.spinGatewayPort.ValueAsInt;
            connection.Terminal.GatewayUsername = this.txtGatewayUsername.Text;
            connection.Terminal.GatewayPassword = this.txtGatewayPassword.Text;
            return true;
        }
    }
}
