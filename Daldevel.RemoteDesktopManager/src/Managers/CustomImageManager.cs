using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The custom images that entries can pick instead of their type's icon. A custom image is
    /// named after its shape and its colour (e.g. "ServerBlue").
    /// </summary>
    public static class CustomImageManager
    {
        private static readonly KeyValuePair<string, string>[] colors =
        {
            new KeyValuePair<string, string>("Black", "#000000"),
            new KeyValuePair<string, string>("Blue", "#1e6fd9"),
            new KeyValuePair<string, string>("Brown", "#8b5a2b"),
            new KeyValuePair<string, string>("Gray", "#808080"),
            new KeyValuePair<string, string>("Green", "#2e9e44"),
            new KeyValuePair<string, string>("Grey", "#808080"),
            new KeyValuePair<string, string>("Orange", "#f28c28"),
            new KeyValuePair<string, string>("Pink", "#e75480"),
            new KeyValuePair<string, string>("Purple", "#7e3fb5"),
            new KeyValuePair<string, string>("Red", "#d62f2f"),
            new KeyValuePair<string, string>("Teal", "#1a9c9c"),
            new KeyValuePair<string, string>("White", "#ffffff"),
            new KeyValuePair<string, string>("Yellow", "#e6c229")
        };

        /// <summary>
        /// The colour of the custom image with that name, as "#rrggbb"; empty when the name
        /// holds no colour.
        /// </summary>
        public static string GetCustomImageColorHex(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
            {
                return string.Empty;
            }

            var match = colors.FirstOrDefault(c => imageName.IndexOf(c.Key, StringComparison.OrdinalIgnoreCase) >= 0);
            return match.Value ?? string.Empty;
        }
    }
}
