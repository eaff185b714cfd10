/*
 * Presents terminal settings for SSH shell sessions: seven combo boxes for enum and tri-state
 * options, and twenty color buttons for the default and cursor colors and the sixteen normal and
 * bright palette entries. The constructor loads every control from OptionManager.Options, using
 * PopulateLocalized for the combos and GetColorFromString to turn stored color strings into RGBA
 * values. Save writes the same settings back, reading each combo through GetComboValue and
 * serializing each button's color with ToHexColor. OnRestoreDefaults resets the color buttons to a
 * fixed palette, and nothing reaches the options until Save runs.
 */
namespace Client.Views.Preferences.SessionTypePreferences
{
    using Client.Extensions;
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gdk;
    using Gtk;
    using System;

    public class SshShellSessionTypePreferencesView: BasePreferencesView, ISettingPage
    {
        /// <summary>
        /// Save reads column 1 of each of these combos' models as the option value.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbBackspaceKeyMode;
        [Builder.Object] private readonly ComboBox cbCopyMode;
        [Builder.Object] private readonly ComboBox cbDisableKeypadMode;
        [Builder.Object] private readonly ComboBox cbInitialKeypadMode;
        [Builder.Object] private readonly ComboBox cbInteractiveAuthentication;
        [Builder.Object] private readonly ComboBox cbLogOverwriteMode;
        [Builder.Object] private readonly ComboBox cbResetScrollOnDisplay;

        /// <summary>
        /// Each button maps to one SSHTerminalColor option, and the constructor, Save and
        /// OnRestoreDefaults each set all twenty in the same order.
        /// </summary>
        [Builder.Object] private readonly ColorButton butForeground;
        [Builder.Object] private readonly ColorButton butBackground;
        [Builder.Object] private readonly ColorButton butCursor;
        [Builder.Object] private readonly ColorButton butCursorText;
        [Builder.Object] private readonly ColorButton butBlackNormal;
        [Builder.Object] private readonly ColorButton butBlackBright;
        [Builder.Object] private readonly ColorButton butRedNormal;
        [Builder.Object] private readonly ColorButton butRedBright;
        [Builder.Object] private readonly ColorButton butGreenNormal;
        [Builder.Object] private readonly ColorButton butGreenBright;
        [Builder.Object] private readonly ColorButton butYellowNormal;
        [Builder.Object] private readonly ColorButton butYellowBright;
        [Builder.Object] private readonly ColorButton butBlueNormal;
        [Builder.Object] private readonly ColorButton butBlueBright;
        [Builder.Object] private readonly ColorButton butMagentaNormal;
        [Builder.Object] private readonly ColorButton butMagentaBright;
        [Builder.Object] private readonly ColorButton butCyanNormal;
        [Builder.Object] private readonly ColorButton butCyanBright;
        [Builder.Object] private readonly ColorButton butWhiteNormal;
        [Builder.Object] private readonly ColorButton butWhiteBright;

        public SshShellSessionTypePreferencesView() 
            : this(BuilderHelper.CreateBuilder("Views.Preferences.SessionTypePreferences.SshShellSessionTypePreferencesView"))
        {
        }

        /// <summary>
        /// Autoconnect has to run before anything else here so the Builder.Object fields are bound;
        /// without it every widget access below would hit an unset field. Translate then localizes
        /// the loaded widgets.
        /// </summary>
        private SshShellSessionTypePreferencesView(Builder builder) 
            : base(builder.GetRawOwnedObject(nameof(SshShellSessionTypePreferencesView)))
        {
            
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "SshShell";
            Title = BusinessResources.ConnectionType_SSHShell;

            // For each enum value, the predicate is true for the one equal to the stored option,
            // which marks the initial row. Most combos read from OptionManager.Options.Terminal,
            // but cbCopyMode uses the top-level TerminalCopyMode.
            cbResetScrollOnDisplay.PopulateLocalized<DefaultBoolean>(value =>
                value == OptionManager.Options.Terminal.ResetScrollOnDisplay);
            cbInteractiveAuthentication.PopulateLocalized<DefaultBoolean>(value =>
                value == OptionManager.Options.Terminal.InteractiveAuthOnTerminal);
            cbCopyMode.PopulateLocalized<TerminalCopyMode>(value =>
                value == OptionManager.Options.TerminalCopyMode);
            cbLogOverwriteMode.PopulateLocalized<TerminalLogOverwriteMode>(value =>
                value == OptionManager.Options.Terminal.LogOverwriteMode);

            // Keypad Settings
            cbDisableKeypadMode.PopulateLocalized<DefaultBoolean>(value =>
                value == OptionManager.Options.Terminal.DisableKeypadMode);
            cbInitialKeypadMode.PopulateLocalized<TerminalKeypadMode>(value =>
                value == OptionManager.Options.Terminal.KeypadMode);
            cbBackspaceKeyMode.PopulateLocalized<TerminalBackspaceKeyMode>(value =>
                value == OptionManager.Options.Terminal.BackspaceKeyMode);

            // Colors are stored as strings such as "#BB0000" and converted to RGBA for the
            // buttons; Save converts them back with ToHexColor.
            butForeground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultForeground);
            butBackground.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorDefaultBackground);
            butCursor.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorBackground);
            butCursorText.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorCursorForeground);
            butBlackNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlack);
            butBlackBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlack);
            butRedNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalRed);
            butRedBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightRed);
            butGreenNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalGreen);
            butGreenBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightGreen);
            butYellowNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalYellow);
            butYellowBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightYellow);
            butBlueNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalBlue);
            butBlueBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightBlue);
            butMagentaNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalMagenta);
            butMagentaBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightMagenta);
            butCyanNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalCyan);
            butCyanBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightCyan);
            butWhiteNormal.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorNormalWhite);
            butWhiteBright.Rgba = GetColorFromString(OptionManager.Options.SSHTerminalColorBrightWhite);            
        }

        /// <summary>
        /// Always returns true. Each combo option passes its own current value as GetComboValue's
        /// fallback, so an option stays unchanged when its combo has no active row.
        /// </summary>
        public bool Save()
        {
            OptionManager.Options.Terminal.ResetScrollOnDisplay = GetComboValue<DefaultBoolean>(cbResetScrollOnDisplay, 1, OptionManager.Options.Terminal.ResetScrollOnDisplay);
            OptionManager.Options.Terminal.InteractiveAuthOnTerminal = GetComboValue<DefaultBoolean>(cbInteractiveAuthentication, 1, OptionManager.Options.Terminal.InteractiveAuthOnTerminal);
            OptionManager.Options.TerminalCopyMode = GetComboValue(cbCopyMode, 1, OptionManager.Options.TerminalCopyMode);
            OptionManager.Options.Terminal.LogOverwriteMode = GetComboValue(cbLogOverwriteMode, 1, OptionManager.Options.Terminal.LogOverwriteMode);

            OptionManager.Options.Terminal.DisableKeypadMode = GetComboValue<DefaultBoolean>(cbDisableKeypadMode, 1, OptionManager.Options.Terminal.DisableKeypadMode);
            OptionManager.Options.Terminal.KeypadMode = GetComboValue<TerminalKeypadMode>(cbInitialKeypadMode, 1, OptionManager.Options.Terminal.KeypadMode);
            OptionManager.Options.Terminal.BackspaceKeyMode = GetComboValue<TerminalBackspaceKeyMode>(cbBackspaceKeyMode, 1, OptionManager.Options.Terminal.BackspaceKeyMode);

            // Every color is written back even if the user never touched it, so after the first
            // Save each stored string takes the form ToHexColor produces.
            OptionManager.Options.SSHTerminalColorDefaultForeground = butForeground.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorDefaultBackground = butBackground.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorCursorBackground = butCursor.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorCursorForeground = butCursorText.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalBlack = butBlackNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightBlack = butBlackBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalRed = butRedNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightRed = butRedBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalGreen = butGreenNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightGreen = butGreenBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalYellow = butYellowNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightYellow = butYellowBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalBlue = butBlueNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightBlue = butBlueBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalMagenta = butMagentaNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightMagenta = butMagentaBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalCyan = butCyanNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightCyan = butCyanBright.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorNormalWhite = butWhiteNormal.Rgba.ToHexColor();
            OptionManager.Options.SSHTerminalColorBrightWhite = butWhiteBright.Rgba.ToHexColor();

            return true;
        }

        /// <summary>
        /// Wraps RGBA.Parse so that a stored or literal color string can be assigned directly to a
        /// ColorButton's Rgba, for example "#00FF00" for the default cursor.
        /// </summary>
        private RGBA GetColorFromString(string colorInformation)
        {
            var rgba = new RGBA();
            rgba.Parse(colorInformation);
            return rgba;
        }

        /// <summary>
        /// Reads the value in the given column of the combo's active row, with the model taken as a
        /// ListStore. It returns defaultValue when no row is active. Every caller passes column 1
        /// and the option's current value as the fallback.
        /// </summary>
        private T GetComboValue<T>(ComboBox cb, int column, T defaultValue)
        {
            if (!cb.GetActiveIter(out var iter))
                return defaultValue;

            var comboValue = (T)(cb.Model as ListStore)?.GetValue(iter, column);

            if (comboValue == null)
                return defaultValue;

            return (T)comboValue;
        }

        /// <summary>
        /// Resets the twenty color buttons to a fixed palette: normal colors use channel values 00
        /// and BB, and bright ones use 55 and FF, for example red #BB0000 and bright red #FF5555.
        /// The combo boxes are left as they are, and the options change only if Save is called
        /// afterwards. The (sender, args) signature matches the signal handlers that Autoconnect
        /// binds by name.
        /// </summary>
        private void OnRestoreDefaults(object sender, EventArgs args)
        {
            // Foreground equals normal white, and the cursor-text color equals the background, so
            // text under the cursor shows in the background color.
            butForeground.Rgba = GetColorFromString("#BBBBBB");
            butBackground.Rgba = GetColorFromString("#000000");
            butCursor.Rgba = GetColorFromString("#00FF00");
            butCursorText.Rgba = GetColorFromString("#000000");
            butBlackNormal.Rgba = GetColorFromString("#000000");
            butBlackBright.Rgba = GetColorFromString("#555555");
            butRedNormal.Rgba = GetColorFromString("#BB0000");
            butRedBright.Rgba = GetColorFromString("#FF5555");
            butGreenNormal.Rgba = GetColorFromString("#00BB00");
            butGreenBright.Rgba = GetColorFromString("#55FF55");
            butYellowNormal.Rgba = GetColorFromString("#BBBB00");
            butYellowBright.Rgba = GetColorFromString("#FFFF55");
            butBlueNormal.Rgba = GetColorFromString("#0000BB");
            butBlueBright.Rgba = GetColorFromString("#5555FF");
            butMagentaNormal.Rgba = GetColorFromString("#BB00BB");
            butMagentaBright.Rgba = GetColorFromString("#FF55FF");
            butCyanNormal.Rgba = GetColorFromString("#00BBBB");
            butCyanBright.Rgba = GetColorFromString("#55FFFF");
            butWhiteNormal.Rgba = GetColorFromString("#BBBBBB");
            butWhiteBright.Rgba = GetColorFromString("#FFFFFF");
        }
    }
}
