using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The general page of a credential entry: its name and its folder.
    /// </summary>
    public class CredentialGeneralSettingsView : EntryGeneralSettingsView
    {
        public CredentialGeneralSettingsView(Connection connection, string selectedGroup = null)
            : base(connection, selectedGroup, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.CredentialGeneralSettingsView"))
        {
        }
    }
}
