using System.Globalization;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Localized texts as the code reaches them, from the registered ILocalizationService.
    /// </summary>
    public static class LocalizationService
    {
        public static CultureInfo InitialCultureInfo => Service.InitialCultureInfo;

        private static ILocalizationService Service => ServiceLocator.Get<ILocalizationService>();

        /// <summary>
        /// The text shown for an enum value.
        /// </summary>
        public static string GetEnumText<T>(T enumValue)
        {
            return Service.GetEnumText(enumValue);
        }

        /// <summary>
        /// "Yes" or "No" in the language of the user interface.
        /// </summary>
        public static string GetYesNo(bool value)
        {
            return Service.GetYesNo(value);
        }
    }
}
