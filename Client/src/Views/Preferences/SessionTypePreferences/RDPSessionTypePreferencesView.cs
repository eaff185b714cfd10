/*
 * Shows the RDP session defaults from OptionManager.Options in five enumeration combos and writes
 * the chosen values back when the preferences window saves. The combo fields are bound by
 * Autoconnect, so the constructor fills them only after that call. Save reads each combo with
 * GetActiveValue, which returns the option's current value when no row is active.
 */
namespace Client.Views.Preferences.SessionTypePreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;

    /// <summary>
    /// Settings page for the defaults of the RDP sessions: the ones an entry takes when its own
    /// setting is left at Default.
    /// </summary>
    public class RDPSessionTypePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly ComboBox cbDisplaySize;
        [Builder.Object] private readonly ComboBox cbScreenSizingMode;
        [Builder.Object] private readonly ComboBox cbSendInputAsUnicode;
        [Builder.Object] private readonly ComboBox cbCodecLevel;
        [Builder.Object] private readonly ComboBox cbLogOffMacro;

        public RDPSessionTypePreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.SessionTypePreferences.RDPSessionTypePreferencesView"))
        {
        }

        private RDPSessionTypePreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(RDPSessionTypePreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // PagedPreferencesView uses this as the page's stack name; an empty name would fall
            // back to "page" plus its index.
            Name = "rdp";
            // Shown as the page's label in the category's side bar.
            Title = BusinessResources.ConnectionType_RDPConfigured;

            // Inherited has no meaning here: these settings are what the entries inherit. A
            // custom size needs the entry's own width and height, so it is not offered either.
            var options = OptionManager.Options;
            // Each predicate compares a row's value with the one now stored in the options.
            cbDisplaySize.PopulateLocalized<ScreenSize>(value => value == options.RDPDisplaySize, ScreenSize.Inherited, ScreenSize.Custom);
            cbScreenSizingMode.PopulateLocalized<RDPScreenSizingMode>(value => value == options.RDPScreenSizingMode, RDPScreenSizingMode.Inherited);
            cbSendInputAsUnicode.PopulateLocalized<DefaultBoolean>(value => value == options.RDPSendInputAsUnicode);
            cbCodecLevel.PopulateLocalized<FreeRDPCodecLevel>(value => value == options.FreeRDPCodecLevel, FreeRDPCodecLevel.Inherited);
            cbLogOffMacro.PopulateLocalized<RDPLogOffMacroType>(value => value == options.RDPLogOffMacroType);
        }

        public bool Save()
        {
            var options = OptionManager.Options;
            // With no active row, GetActiveValue returns the second argument, so the stored option
            // is written back unchanged.
            options.RDPDisplaySize = GetActiveValue(cbDisplaySize, options.RDPDisplaySize);
            options.RDPScreenSizingMode = GetActiveValue(cbScreenSizingMode, options.RDPScreenSizingMode);
            options.RDPSendInputAsUnicode = GetActiveValue(cbSendInputAsUnicode, options.RDPSendInputAsUnicode);
            options.FreeRDPCodecLevel = GetActiveValue(cbCodecLevel, options.FreeRDPCodecLevel);
            options.RDPLogOffMacroType = GetActiveValue(cbLogOffMacro, options.RDPLogOffMacroType);
            // Nothing here can be refused, so this page never makes the category's combined Save
            // return false.
            return true;
        }
    }
}
