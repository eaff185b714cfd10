using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The images of entries as the code reaches them; ImageManager holds them.
    /// </summary>
    public static class ImageService
    {
        /// <summary>
        /// The entry's icon at 16 pixels.
        /// </summary>
        public static IImage GetSmallImage(Connection connection)
        {
            return ImageManager.GetSmallImage(ImageManager.GetImageIndex(connection));
        }
    }
}
