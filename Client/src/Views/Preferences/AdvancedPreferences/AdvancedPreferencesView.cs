/*
 * Settings page for the debug level, multi-threaded loading and non-upgraded data sources. The
 * constructor copies each value from OptionManager.Options into its widget, and Save writes the
 * widgets back into the same options object. Save never rejects input, so it always returns true.
 */
namespace Client.Views.Preferences.AdvancedPreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;

    /// <summary>
    /// Settings page for the advanced options: what the log keeps, and how the data sources load.
    /// </summary>
    public class AdvancedPreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly ComboBox cbDebugLevel;
        [Builder.Object] private readonly CheckButton chkDisableMultiThreadLoading;
        [Builder.Object] private readonly CheckButton chkAllowNonUpgradedDataSource;

        public AdvancedPreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.AdvancedPreferences.AdvancedPreferencesView"))
        {
        }

        private AdvancedPreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(AdvancedPreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Name and Title identify the page to the preferences view that hosts it.
            Name = "advanced";
            Title = UIResources.lblAdvanced;

            // Fills the combo with every DebugLevel value as localized text and selects the one
            // equal to the stored level.
            cbDebugLevel.PopulateLocalized<DebugLevel>(value => value == OptionManager.Options.DebugLevel);
            chkDisableMultiThreadLoading.Active = OptionManager.Options.DisableMultiThreadLoading;
            chkAllowNonUpgradedDataSource.Active = OptionManager.Options.AllowNonUpgradedDataSource;
        }

        public bool Save()
        {
            // The stored level is passed as the fallback, so it is kept when the combo has no
            // usable selection.
            OptionManager.Options.DebugLevel = GetActiveValue(cbDebugLevel, OptionManager.Options.DebugLevel);
            OptionManager.Options.DisableMultiThreadLoading = chkDisableMultiThreadLoading.Active;
            OptionManager.Options.AllowNonUpgradedDataSource = chkAllowNonUpgradedDataSource.Active;
            // Nothing here can fail validation, so saving always succeeds.
            return true;
        }
    }
}
