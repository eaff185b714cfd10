/*
 * Declares IImage utilities: reading dimensions through two out ints, decoding an image from
 * bytes, producing Base64 text in a chosen ImageFormat, and resizing to a given width and height.
 */
using System.Drawing.Imaging;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImageUtilsService : IService
    {
        void GetImageDimensions(IImage image, out int width, out int height);
        IImage GetImageFromBytes(byte[] bytes);

        string ImageToBase64(IImage image, ImageFormat format);

        IImage ResizeImage(IImage srcImage, int newWidth, int newHeight);

	}

   
}
