/*
 * Settings page holding one check box for ConfirmExit. The constructor reads the option into the
 * box, and Save writes it back and always succeeds.
 */
namespace Client.Views.Preferences.GeneralPreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;

    /// <summary>
    /// Settings page for what the program does when it is closed: whether it asks first.
    /// </summary>
    public class ApplicationCloseGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkConfirmExit;

        public ApplicationCloseGeneralPreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.GeneralPreferences.ApplicationCloseGeneralPreferencesView"))
        {
        }

        private ApplicationCloseGeneralPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(ApplicationCloseGeneralPreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "applicationClose";
            Title = UIResources.lblApplicationClose;

            // The box starts from the stored option so that saving without a change keeps it as it
            // was.
            chkConfirmExit.Active = OptionManager.Options.ConfirmExit;
        }

        public bool Save()
        {
            OptionManager.Options.ConfirmExit = chkConfirmExit.Active;
            // A check box cannot hold an invalid value, so true is always returned.
            return true;
        }
    }
}
