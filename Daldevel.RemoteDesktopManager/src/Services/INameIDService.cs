/*
 * Declares GetNameID overloads, each taking one connection type enum and a subtype string and
 * returning a string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface INameIDService : IService
    {
        string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType);

        string GetNameID(DocumentConnectionType connectionType, string connectionSubType);

        string GetNameID(GroupConnectionType connectionType, string connectionSubType);

        string GetNameID(DataEntryConnectionType connectionType, string connectionSubType);

        /// <summary>
        /// Six enums are covered. Unlike the image service, ContactConnectionType,
        /// SessionToolConnectionType and VPNApplication have no overload here, while
        /// SyncConnectionType does.
        /// </summary>
        string GetNameID(ConnectionType connectionType, string connectionSubType);

        string GetNameID(SyncConnectionType connectionType, string connectionSubType);
    }
}
