/*
 * Supplies the images shown for entries: type images by index from ImageManager, named images from
 * ImageStore, scaled files from disk, site icons fetched over HTTP and PNG bytes for storage.
 * Indexes from 0 up to the number of ConnectionType values minus one are type images. The index
 * equal to that count is the running-entry image, which the int lookups catch before they ask
 * ImageManager. The two ImageList properties wrap those int lookups, so list positions and
 * RunningImageIndex agree. Nothing is cached here; every read and call builds or fetches anew.
 */
using System;
using System.IO;
using System.Net;
using Core.Graphics;
using Daldevel.Images;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The images of entries from ImageManager, indexed by entry type; after the types comes
    /// the image of running entries. A type's default image is the store's image of its name.
    /// </summary>
    public class DefaultImageService : IImageService
    {
        public ImageList LargeImageList => new ImageList(this.GetLargeImage);

        /// <summary>
        /// Example: with 20 ConnectionType values running from 0, this is 20, one past the last
        /// type index 19; adding a value to the enum moves it.
        /// </summary>
        public int RunningImageIndex => Enum.GetValues(typeof(ConnectionType)).Length;

        public ImageList SmallImageList => new ImageList(this.GetSmallImage);

        public IImage GetDefaultLargeImage(ConnectionType connectionType, string connectionSubType) => ImageManager.GetLargeImage((int)connectionType);

        /// <summary>
        /// The key is the enum value's name with "Large" appended, so a value named Web looks up
        /// "WebLarge"; every large overload below follows the same rule.
        /// </summary>
        public IImage GetDefaultLargeImage(ContactConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultLargeImage(DataEntryConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultLargeImage(GroupConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultLargeImage(CredentialResolverConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultLargeImage(SessionToolConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultLargeImage(DocumentConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultLargeImage(VPNApplication connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Large");

        public IImage GetDefaultSmallImage(ConnectionType connectionType, string connectionSubType) => ImageManager.GetSmallImage((int)connectionType);

        /// <summary>
        /// The small overloads append "Small" instead, so the small and large images of one type
        /// share the same name stem.
        /// </summary>
        public IImage GetDefaultSmallImage(ContactConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        public IImage GetDefaultSmallImage(DataEntryConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        public IImage GetDefaultSmallImage(DocumentConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        public IImage GetDefaultSmallImage(GroupConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        public IImage GetDefaultSmallImage(CredentialResolverConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        public IImage GetDefaultSmallImage(SessionToolConnectionType connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        public IImage GetDefaultSmallImage(VPNApplication connectionType, string connectionSubType) => ImageStore.Get(connectionType + "Small");

        /// <summary>
        /// The site's /favicon.ico; defaultImage when it can't be had within the timeout.
        /// </summary>
        public IImage GetFavicon(string website, IImage defaultImage, int timeout = 2000)
        {
            try
            {
                var request = WebRequest.Create(new Uri(new Uri(website.Contains("://") ? website : "http://" + website), "/favicon.ico"));
                // In milliseconds, as WebRequest.Timeout takes it; the default 2000 is two
                // seconds.
                request.Timeout = timeout;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    // Gdk.Pixbuf decodes the response body; a body that is not an image throws and
                    // falls to the catch.
                    return new Image(new Pixbuf(stream));
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether a bad address, a timeout, an HTTP error or an undecodable
                // body, is logged at debug level only and answered with defaultImage, which is
                // whatever the caller passed, null included.
                LogManager.LogDebug(ex.Message);
                return defaultImage;
            }
        }

        /// <summary>
        /// The image file scaled to the width; null when there is no such file.
        /// </summary>
        public IImage GetImage(string fileName, int defaultWidth)
        {
            // Height -1 lets Pixbuf keep the aspect ratio while fitting defaultWidth; a file that
            // exists but is not an image throws, since nothing here catches it.
            return File.Exists(fileName) ? new Image(new Pixbuf(fileName, defaultWidth, -1)) : null;
        }

        public IImage GetImageByConnectionID(string connectionID)
        {
            var connection = ConnectionService.FindConnection(connectionID);
            // An unknown ID gives null rather than a default image.
            return connection == null ? null : this.GetLargeImage(connection);
        }

        /// <summary>
        /// The image as PNG.
        /// </summary>
        public byte[] GetImageBytes(IImage image)
        {
            // A null image gives null through the ?. operator; otherwise the image becomes a
            // Pixbuf and is encoded with the "png" saver.
            return image?.ToPixbuf().SaveToBuffer("png");
        }

        public int GetImageIndex(Connection connection, bool selected = false) => ImageManager.GetImageIndex(connection);

        public IImage GetLargeImage(Connection connection) => ImageManager.GetLargeImage(connection);

        public IImage GetLargeImage(int index) => index == this.RunningImageIndex ? ImageStore.Get("RunningLarge") : ImageManager.GetLargeImage(index);

        /// <summary>
        /// Resolves the entry to its image index first and then reads the small image at that
        /// index, whereas GetLargeImage(Connection) asks ImageManager with the entry itself.
        /// </summary>
        public IImage GetSmallImage(Connection connection) => ImageManager.GetSmallImage(ImageManager.GetImageIndex(connection));

        public IImage GetSmallImage(int index) => index == this.RunningImageIndex ? ImageStore.Get("RunningSmall") : ImageManager.GetSmallImage(index);
    }
}
