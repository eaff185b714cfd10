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
    }
}
