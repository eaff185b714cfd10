using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The images of entries as the code reaches them, from the registered IImageService.
    /// </summary>
    public static class ImageService
    {
        /// <summary>
        /// The entry's icon at 16 pixels.
        /// </summary>
        public static IImage GetSmallImage(Connection connection)
        {
            return ServiceLocator.Get<IImageService>().GetSmallImage(connection);
        }
    }
}
