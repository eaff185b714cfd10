using Daldevel.Drawing;
using Daldevel.Images;

namespace Daldevel.Resources
{
    /// <summary>
    /// The images of an icon known by its SVG name (the names of SvgNames), in the sizes the
    /// lists use, from the program's image store.
    /// </summary>
    public static class SvgImage
    {
        public static Image GetLarge(string svgName)
        {
            return ImageStore.Get(svgName + "Large");
        }

        public static Image GetSmall(string svgName)
        {
            return ImageStore.Get(svgName + "Small");
        }
    }
}
