/*
 * Group settings dialog whose general page is built with the connection and the flag saying
 * whether the group is new.
 */
using Client.Helpers;
using Client.Views.Connections.GroupSettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
    public sealed class ConnectionGroupSettingsWindow : BaseConnectionSettingsWindow
    {
        #region Constructor
        public ConnectionGroupSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {}
        #endregion

		protected override Widget GetGeneralSettings()
		{
			return new GroupGeneralSettingsView(Connection, IsNew);
		}
	}
}
