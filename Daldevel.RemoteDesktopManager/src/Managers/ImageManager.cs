using Core.Graphics;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The image of each entry: one image per entry type, found by its index.
    /// </summary>
    public static class ImageManager
    {
        /// <summary>
        /// The application's own large image.
        /// </summary>
        public static Daldevel.Drawing.Image ApplicationLarge => Properties.ImageResources.ApplicationLarge;

        public static int GetImageIndex(Connection connection)
        {
            return connection == null ? -1 : (int)connection.ConnectionType;
        }

        /// <summary>
        /// The large image of the entry: the one of its type.
        /// </summary>
        public static IImage GetLargeImage(Connection connection)
        {
            return GetLargeImage(GetImageIndex(connection));
        }

        public static IImage GetLargeImage(int index)
        {
            return ImageStore.Get(((ConnectionType)index) + "Large");
        }

        public static IImage GetSmallImage(int index)
        {
            return ImageStore.Get(((ConnectionType)index) + "Small");
        }
    }
}
