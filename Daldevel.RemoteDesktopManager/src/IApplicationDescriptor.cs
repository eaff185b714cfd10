/*
 * Describes the running application through one set of get-only values: names and tags, icons as
 * IImage, file extensions and filters, option and layout file names, registry paths, update feeds,
 * licensing and a long list of web addresses. Besides these it has two behaviors: checking whether
 * a ConnectionType is valid and setting up file associations. Since every property is read-only,
 * callers cannot change the description through this interface.
 */
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager
{
    public interface IApplicationDescriptor
    {
        // Behavior
        bool IsValidConnectionType(ConnectionType connectionType);
        /// <summary>
        /// Takes no arguments and returns nothing, so its effect lies entirely in the
        /// implementation.
        /// </summary>
        void SetFileAssociation();

        // Properties
        IImage ApplicationIcon { get; }
        IImage ApplicationLarge { get; }
        string ApplicationName { get; }
        string ApplicationNameNoSpace { get; }
        IImage ApplicationSmall { get; }
        string ApplicationTag { get; }
        IImage ApplicationTrayIcon { get; }
        ApplicationType ApplicationType { get; }
        /// <summary>
        /// Update addresses come in beta and regular pairs here and in UpdateFeedBetaUrl and
        /// UpdateFeedUrl.
        /// </summary>
        string ChangeHistoryUpdateBetaUrl { get; }
        string ChangeHistoryUpdateUrl { get; }
        ApplicationSource ClientApplication { get; }
        ApplicationPlatform ClientPlatform { get; }
        IImage DashboardApplicationLarge { get; }
        string DefaultExtension { get; }
        /// <summary>
        /// Returned as string arrays, as is ImportFilter, rather than a single filter string.
        /// </summary>
        string[] DefaultFilter { get; }
        string DefaultLayoutFileName { get; }
        string ExecutableName { get; }
        /// <summary>
        /// An int port; the interface enforces no range.
        /// </summary>
        int HttpBrowserLinkerPort { get; }
        string[] ImportFilter { get; }
        /// <summary>
        /// Read-only flag reporting whether jumping is supported.
        /// </summary>
        bool JumpSupported { get; }
        string LicenseProductName { get; }
        string LicenseProductVersion { get; }
        string LocalApplicationSubDirectory { get; }
        string ManifestEnterpriseImage { get; }
        string ManifestFreeImage { get; }
        string OptionBaseFileName { get; }
        string OptionExtensionFileName { get; }
        string OptionFileName { get; }
        string OptionLayoutFileName { get; }
        string OptionQuickToolbarFileName { get; }
        string RegisterFreeHelpUrl { get; }
        string RegistryApplicationPath { get; }
        string RegistryPolicyPath { get; }
        string Tag { get; }
        string TrackingCode { get; }
        string TrackingWebSite { get; }
        string UpdateFeedBetaUrl { get; }
        string UpdateFeedUrl { get; }
        string UpdateProgramExe { get; }
        string UpdateProgramUrl { get; }
        string UpdateProgramVersion { get; }
        /// <summary>
        /// All WebSite... members are plain strings with nothing here to check their format.
        /// </summary>
        string WebSiteBuy { get; }
        string WebSiteChangeHistory { get; }
        string WebSiteDownload { get; }
        string WebSiteDownloadFree { get; }
        string WebSiteFeatures { get; }
        string WebSiteFollowUs { get; }
        string WebSiteFollowUsBlog { get; }
        string WebSiteFollowUsFacebook { get; }
        string WebSiteFollowUsLinkedIn { get; }
        string WebSiteFollowUsSpiceworks { get; }
        string WebSiteFollowUsTwitter { get; }
        string WebSiteFollowUsYoutube { get; }
        string WebSiteForum { get; }
        string WebSiteHelp { get; }
        string WebSiteHome { get; }
        string WebSiteTranslationContribute { get; }
        string WebSiteTranslationManager { get; }
        string WebSiteTrial { get; }
        string WebSiteTwoFactorEmailHelp { get; }
        string WebSiteTwoFactorHelp { get; }
        string WebSiteTwoFactorSmsHelp { get; }
        string WebSiteWhatsNew { get; }
    }
}
