using System;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Countries as entries store them: by their two-letter ISO 3166 code.
    /// </summary>
    public static class CountryService
    {
        /// <summary>
        /// The name of the country in the language of the user interface (e.g. "CA" gives
        /// "Canada"); empty for no code, the code itself when it names no country.
        /// </summary>
        public static string GetCountryName(string countryCode)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                return string.Empty;
            }

            try
            {
                return new RegionInfo(countryCode.Trim()).DisplayName;
            }
            catch (ArgumentException)
            {
                return countryCode;
            }
        }
    }
}
