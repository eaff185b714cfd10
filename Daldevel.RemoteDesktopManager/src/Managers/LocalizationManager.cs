using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Localization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The language of the program and its texts by key.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// The culture dates and numbers are written in.
        /// </summary>
        public static CultureInfo CurrentCulture => CultureInfo.CurrentCulture;

        public static LocalizationSource Source { get; } = new LocalizationSource();

        /// <summary>
        /// The language of the user interface.
        /// </summary>
        public static CultureInfo UICulture => CultureInfo.CurrentUICulture;

        /// <summary>
        /// The language chosen in the options (a culture name, e.g. "en"); empty for the
        /// system's language.
        /// </summary>
        public static string CurrentLanguage => OptionManager.Options.CurrentLanguage ?? string.Empty;

        /// <summary>
        /// The language the user interface started in; a language chosen since then takes effect
        /// at the next start.
        /// </summary>
        public static CultureInfo InitialCultureInfo { get; private set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// The languages that can be chosen: the system's language, then each language the
        /// program's texts are written in (English, and each translation shipped beside it).
        /// </summary>
        public static LanguageInfo[] LanguageInfos
        {
            get
            {
                var languages = new List<LanguageInfo> { new LanguageInfo(string.Empty), new LanguageInfo("en") };
                var folder = Path.GetDirectoryName(typeof(LocalizationManager).Assembly.Location);
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    var resources = Path.GetFileNameWithoutExtension(typeof(LocalizationManager).Assembly.Location) + ".resources.dll";
                    foreach (var directory in Directory.GetDirectories(folder).Where(d => File.Exists(Path.Combine(d, resources))).OrderBy(d => d))
                    {
                        var name = Path.GetFileName(directory);
                        if (CultureInfo.GetCultures(CultureTypes.AllCultures).Any(c => c.Name == name) && languages.All(l => l.CultureName != name))
                        {
                            languages.Add(new LanguageInfo(name));
                        }
                    }
                }

                return languages.ToArray();
            }
        }

        /// <summary>
        /// The culture of the language name; the system's language for an empty or unknown name.
        /// </summary>
        public static CultureInfo CreateCultureInfo(string language)
        {
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(language);
                }
                catch (CultureNotFoundException ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }

            return CultureInfo.InstalledUICulture;
        }

        /// <summary>
        /// The text shown for an enum value: the resource "Type_Value" (e.g.
        /// "PasswordQualityEstimator_VeryWeak"), else the value's name split into words.
        /// </summary>
        public static string GetEnumText<T>(T enumValue)
        {
            var name = enumValue?.ToString() ?? string.Empty;
            return Source.GetTranslationWithNull(typeof(T).Name + "_" + name, UICulture) ?? Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }

        /// <summary>
        /// Puts the user interface in the language chosen in the options; the program's start
        /// calls it once the options are read.
        /// </summary>
        public static void Initialize()
        {
            var culture = CreateCultureInfo(CurrentLanguage);
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            InitialCultureInfo = culture;
        }

        /// <summary>
        /// A language that can be chosen, named in its own language.
        /// </summary>
        public class LanguageInfo
        {
            public LanguageInfo(string cultureName)
            {
                this.CultureName = cultureName ?? string.Empty;
            }

            /// <summary>
            /// The culture name ("en", "fr", ...); empty for the system's language.
            /// </summary>
            public string CultureName { get; }

            public override string ToString()
            {
                if (string.IsNullOrEmpty(this.CultureName))
                {
                    return Properties.UIResources.lblSystemLanguage;
                }

                var culture = CreateCultureInfo(this.CultureName);
                return culture.TextInfo.ToTitleCase(culture.NativeName);
            }
        }
    }
}
