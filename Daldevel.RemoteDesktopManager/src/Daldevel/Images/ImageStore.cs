using System.Collections.Generic;
using Daldevel.Drawing;

namespace Daldevel.Images
{
    /// <summary>
    /// The application's images by name. The art is not shipped: each name gets a blank
    /// placeholder, 16 pixels square for a "...Small" name and 32 for the others.
    /// </summary>
    public static class ImageStore
    {
        private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

        public static Image Get(string name)
        {
            lock (images)
            {
                if (!images.TryGetValue(name, out var image))
                {
                    var size = name.EndsWith("Small") ? 16 : 32;
                    image = new Image(size, size);
                    images.Add(name, image);
                }

                return image;
            }
        }

        /// <summary>
        /// The SVG markup of the named icon, drawn in the given colour (any CSS colour;
        /// "currentColor" takes the colour of the text around it). As for the bitmaps, the art
        /// is not shipped: every name gives the same plain rounded square outline, titled with
        /// the name. An empty name gives an empty text.
        /// </summary>
        public static string GetSvgRaw(string name, string color)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            string title = Daldevel.Utils.HtmlUtils.HtmlEncode(name);
            string stroke = string.IsNullOrEmpty(color) ? "currentColor" : Daldevel.Utils.HtmlUtils.HtmlEncode(color);
            return $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 32 32\" data-name=\"{title}\"><title>{title}</title>" +
                   $"<rect x=\"4\" y=\"4\" width=\"24\" height=\"24\" rx=\"5\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"2\"/></svg>";
        }
    }
}
