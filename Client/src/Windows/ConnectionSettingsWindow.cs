/*
 * Standard connection settings dialog that supplies the shared window's general page for an
 * ordinary connection.
 */
using Client.Helpers;
using Client.Views.Connections;
using Client.Views.Connections.CredentialSettings;
using Client.Views.Connections.ConnectionSettings;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows
{
    public sealed class ConnectionSettingsWindow : BaseConnectionSettingsWindow
	{
        #region Constructor
        public ConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false) : base(connection, typeDescriptor, isNew, showGeneral, canChangeType)
        {}
        #endregion

		protected override Widget GetGeneralSettings()
		{
            // An empty Group falls back to the connection's own name, so a connection "Web01" with
            // Group "" passes "Web01"; a null Group is passed unchanged.
            return new ConnectionGeneralSettingsView(Connection, Connection.Group == string.Empty ? Connection.Name : Connection.Group);
		}
	}
}
