/*
 * Lets the user pick the UI language and theme, and shows a notice label next to each when the
 * selection differs from a baseline. The constructor fills the language store from
 * LocalizationManager.LanguageInfos and the theme store from the LinuxUITheme values, and records
 * the theme it preselects. It then calls both change handlers once to set the labels' initial
 * visibility. Save stores the selected culture name and theme in OptionManager.Options.
 */
namespace Client.Views.Preferences.UserInterfacePreferences
{
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Gtk;
    using System;

    public class UserInterfaceUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly Label txtThemeChanges;
        [Builder.Object] private readonly Label txtLanguageChanges;

        [Builder.Object] private readonly ComboBox cbLanguages;
        [Builder.Object] private readonly ComboBox cbTheme;

        [Builder.Object] private readonly ListStore languageStore;
        [Builder.Object] private readonly ListStore themeStore;

        /// <summary>
        /// Holds the theme that was selected when the page was built, and is the baseline
        /// OnThemeChange compares against. It keeps the enum default if no row matched the stored
        /// theme.
        /// </summary>
        private LinuxUITheme initialLinuxTheme;

        public UserInterfaceUserInterfacePreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.UserInterfacePreferences.UserInterfaceUserInterfacePreferencesView"))
        {
        }

        private UserInterfaceUserInterfacePreferencesView(Builder builder) : base(builder.GetRawOwnedObject(nameof(UserInterfaceUserInterfacePreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "userInterface";
            Title = UIResources.butUserInterface;

            // Languages
            foreach (var info in LocalizationManager.LanguageInfos)
            {
                // Each row is (display text, LanguageInfo), so column 1 holds the object that Save
                // and OnLanguageChange cast back. If languageStore is null, TreeIter.Zero is used
                // instead of an appended row.
                var iter = languageStore?.AppendValues(info.ToString(), info) ?? TreeIter.Zero;
                if (info.CultureName == LocalizationManager.CurrentLanguage)
                {
                    cbLanguages.SetActiveIter(iter);
                }
            }

            // Themes
            EnumHelper.EachLocalizedValue<LinuxUITheme>((theme, value) =>
            {
                var theIter = themeStore.AppendValues(value, theme);
                if (theme == OptionManager.Options.LinuxTheme)
                {
                    cbTheme.SetActiveIter(theIter);
                    initialLinuxTheme = OptionManager.Options.LinuxTheme;
                }
            });

            // Called once directly with null arguments, which neither handler reads, so the notice
            // labels match the preselected rows from the start.
            OnLanguageChange(null, null);
            OnThemeChange(null, null);
        }

        public bool Save()
        {
            if (cbLanguages.GetActiveIter(out var langIter))
            {
                // Only the culture name goes into the options;
                // LocalizationManager.CurrentLanguage, which chose the initial row, is not touched
                // here.
                var info = (LocalizationManager.LanguageInfo)languageStore.GetValue(langIter, 1);
                OptionManager.Options.CurrentLanguage = info.CultureName;
            }

            if (cbTheme.GetActiveIter(out var themeIter))
            {
                OptionManager.Options.LinuxTheme = (LinuxUITheme)themeStore.GetValue(themeIter, 1);
            }

            return true;
        }

        private void OnThemeChange(object sender, EventArgs args)
        {

            if (cbTheme.GetActiveIter(out var themeIter))
            {
                // For example, if the page opened on one theme and the user picks another, the
                // label appears; picking the original theme again hides it.
                txtThemeChanges.Visible = initialLinuxTheme != (LinuxUITheme)themeStore.GetValue(themeIter, 1);
            }
        }

        private void OnLanguageChange(object sender, EventArgs args)
        {
            if (cbLanguages.GetActiveIter(out var langIter))
            {
                var selectedLanguage = (LocalizationManager.LanguageInfo)languageStore.GetValue(langIter, 1);

                // The selected culture name is turned into a CultureInfo, and its Name is compared
                // with InitialCultureInfo.Name, not with the last saved option.
                txtLanguageChanges.Visible = LocalizationManager.CreateCultureInfo(selectedLanguage.CultureName).Name != LocalizationManager.InitialCultureInfo.Name;
            }
        }
    }
}
