namespace Client.Views.Preferences.GeneralPreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;

    /// <summary>
    /// Settings page for what the program does when it starts: whether it looks for a newer
    /// version.
    /// </summary>
    public class ApplicationStartGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkCheckForUpdateAtStartup;

        public ApplicationStartGeneralPreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.GeneralPreferences.ApplicationStartGeneralPreferencesView"))
        {
        }

        private ApplicationStartGeneralPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(ApplicationStartGeneralPreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "applicationStart";
            Title = UIResources.lblApplicationStart;

            // The check at start is off whatever is chosen here while updates are disabled.
            chkCheckForUpdateAtStartup.Active = OptionManager.Options.CheckForUpdateAtStartup;
            chkCheckForUpdateAtStartup.Sensitive = !OptionManager.Options.DisableAutoUpdate;
        }

        public bool Save()
        {
            OptionManager.Options.CheckForUpdateAtStartup = chkCheckForUpdateAtStartup.Active;
            return true;
        }
    }
}
