/*
 * Data entry settings dialog that differs from the shared window only by adding a data entry
 * general page built from the connection and its group.
 */
using Client.Helpers;
using Client.Views.Connections.DataEntrySettings;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
    public sealed class ConnectionDataEntrySettingsWindow : BaseConnectionSettingsWindow
    {
        #region Constructor
        public ConnectionDataEntrySettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {}
        #endregion

		protected override Widget GetGeneralSettings()
		{
			return new DataEntryGeneralSettingsView(Connection, Connection.Group);
		}
	}
}
