/*
 * Declares image lookup. It returns a default large or small image for each connection type enum
 * paired with a subtype string, and images for a given Connection or for an index. It also exposes
 * shared small and large ImageLists, fetches favicons with a caller-supplied fallback image, and
 * converts an IImage to bytes.
 */
using System.Drawing.Imaging;

using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImageService : IService
    {
        ImageList LargeImageList { get; }

        int RunningImageIndex { get; }

        ImageList SmallImageList { get; }

        /// <summary>
        /// Each of the eight connection type enums has its own large overload and its own small
        /// overload, so a new type enum needs both overloads added here.
        /// </summary>
        IImage GetDefaultLargeImage(ConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(ContactConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(DataEntryConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(GroupConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(CredentialResolverConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(SessionToolConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(DocumentConnectionType connectionType, string connectionSubType);

        IImage GetDefaultLargeImage(VPNApplication connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(ConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(ContactConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(DataEntryConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(DocumentConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(GroupConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(CredentialResolverConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(SessionToolConnectionType connectionType, string connectionSubType);

        IImage GetDefaultSmallImage(VPNApplication connectionType, string connectionSubType);

        /// <summary>
        /// The caller supplies defaultImage, and timeout defaults to 2000 when it is omitted.
        /// </summary>
        IImage GetFavicon(string website, IImage defaultImage, int timeout = 2000);

        IImage GetImage(string fileName, int defaultWidth);

        IImage GetImageByConnectionID(string connectionID);

        byte[] GetImageBytes(IImage image);

        /// <summary>
        /// Returns an int index rather than an image, and selected defaults to false.
        /// </summary>
        int GetImageIndex(Business.Connection connection, bool selected = false);

        IImage GetLargeImage(Business.Connection connection);

        /// <summary>
        /// These index-based overloads sit beside the Connection-based ones, so a caller that holds
        /// only an index can still fetch an image.
        /// </summary>
        IImage GetLargeImage(int index);

        IImage GetSmallImage(Business.Connection connection);

        IImage GetSmallImage(int index);
    }
}
