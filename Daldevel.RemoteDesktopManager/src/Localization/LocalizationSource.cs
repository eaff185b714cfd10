using System.Globalization;
using System.Resources;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Localization
{
    /// <summary>
    /// The program's texts by key, looked up in the string resources of the user interface, the
    /// messages and the business names, in that order.
    /// </summary>
    public class LocalizationSource
    {
        private readonly ResourceManager[] resourceManagers =
        {
            UIResources.ResourceManager,
            MsgResources.ResourceManager,
            BusinessResources.ResourceManager,
        };

        /// <summary>
        /// The text of the key in the culture; the key itself when no resource has it.
        /// </summary>
        public string GetTranslation(string key, CultureInfo culture)
        {
            return this.GetTranslationWithNull(key, culture) ?? key;
        }

        /// <summary>
        /// The text of the key in the culture; null when no resource has it.
        /// </summary>
        public string GetTranslationWithNull(string key, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            foreach (var resourceManager in this.resourceManagers)
            {
                var text = resourceManager.GetString(key, culture);
                if (text != null)
                {
                    return text;
                }
            }

            return null;
        }
    }
}
