/*
 * Edits the commands a shell connection sends after sign-in, as one multi-line text. The
 * builder-based constructor fills the text view from connection.Terminal, and Save writes the
 * whole buffer back unchanged.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Post-login commands tab of the SSH shell settings: the commands typed once signed in, one
    /// a line.
    /// </summary>
    public class SshShellConnectionSettingsAfterLoginCommandsView : BaseSshShellConnectionSettingsView
    {
        [Builder.Object]
        readonly TextView txtCommands;

        public SshShellConnectionSettingsAfterLoginCommandsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsAfterLoginCommandsView"))
        {
        }

        SshShellConnectionSettingsAfterLoginCommandsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // A null value shows as an empty buffer, and Save then stores it as an empty string
            // rather than null.
            this.txtCommands.Buffer.Text = connection.Terminal.AfterLoginCommands ?? string.Empty;
        }

        public override bool Save(Connection connection)
        {
            // The text is stored as typed, line breaks and blank lines included; nothing is
            // trimmed or split here.
            connection.Terminal.AfterLoginCommands = this.txtCommands.Buffer.Text;
            return true;
        }
    }
}
