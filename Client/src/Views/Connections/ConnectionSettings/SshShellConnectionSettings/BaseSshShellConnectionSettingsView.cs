using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// A tab of the SSH shell settings (SshShellConnectionSettingsView). Each tab loads itself
    /// from the entry when it is made and writes its fields back to the entry it is given on Save;
    /// false keeps the settings window open.
    /// </summary>
    public abstract class BaseSshShellConnectionSettingsView : Box
    {
        protected BaseSshShellConnectionSettingsView(IntPtr raw) : base(raw)
        {
        }

        public abstract bool Save(Connection connection);
    }
}
