using Client.Helpers;
using Daldevel.RemoteDesktopManager;

namespace Client.Views.Connections.ConnectionSettings
{
    public partial class ConnectionGeneralSettingsView
    {
        /// <summary>
        /// Fills the display modes, the entry's own active. Their names are shown as they are
        /// declared, so OnDisplayModeChanged can read the mode back from the text.
        /// </summary>
        private void FillDisplayMode()
        {
            EnumHelper.PopulateLocalized<ConnectionDisplayMode>(this.cbDisplayMode, value => value == this.Connection.DisplayMode);
        }
    }
}
