using Gdk;

namespace Client.Extensions
{
    /// <summary>
    /// Colours of GTK as the options and the entries keep them.
    /// </summary>
    public static class RgbaExtensions
    {
        /// <summary>
        /// The colour as "#RRGGBB" (the alpha is dropped), as Gdk.RGBA.Parse reads it back.
        /// </summary>
        public static string ToHexColor(this RGBA color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(color.Red), ToByte(color.Green), ToByte(color.Blue));
        }

        private static int ToByte(double value)
        {
            var scaled = (int)System.Math.Round(value * 255);
            return scaled < 0 ? 0 : scaled > 255 ? 255 : scaled;
        }
    }
}
