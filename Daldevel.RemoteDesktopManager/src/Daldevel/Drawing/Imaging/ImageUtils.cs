using System;
using System.Drawing.Imaging;
using Core.Graphics;

namespace Daldevel.Drawing.Imaging
{
    /// <summary>
    /// Conversions of images.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// The image encoded in the given format (PNG, JPEG, BMP, TIFF or ICO; PNG for any
        /// other), in base 64; an empty text for no image.
        /// </summary>
        public static string ImageToBase64(IImage image, ImageFormat format)
        {
            var pixbuf = image?.ToPixbuf();
            if (pixbuf == null)
            {
                return string.Empty;
            }

            return Convert.ToBase64String(pixbuf.SaveToBuffer(GetPixbufType(format)));
        }

        private static string GetPixbufType(ImageFormat format)
        {
            if (format == null)
            {
                return "png";
            }
            if (format.Equals(ImageFormat.Jpeg))
            {
                return "jpeg";
            }
            if (format.Equals(ImageFormat.Bmp))
            {
                return "bmp";
            }
            if (format.Equals(ImageFormat.Tiff))
            {
                return "tiff";
            }
            if (format.Equals(ImageFormat.Icon))
            {
                return "ico";
            }

            return "png";
        }
    }
}
