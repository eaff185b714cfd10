using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.DataEntrySettings
{
    /// <summary>
    /// The general page of a data entry: its name and its folder.
    /// </summary>
    public class DataEntryGeneralSettingsView : EntryGeneralSettingsView
    {
        public DataEntryGeneralSettingsView(Connection connection, string selectedGroup = null)
            : base(connection, selectedGroup, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.DataEntryGeneralSettingsView"))
        {
        }
    }
}
