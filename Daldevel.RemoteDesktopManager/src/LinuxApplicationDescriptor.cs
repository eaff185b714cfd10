/*
 * Describes this program to shared code on Linux: its names, tags, icons, file names and filters,
 * and every web address it opens. Web addresses are built on each read from two appSettings
 * values, read through ConfigurationManager, with trailing slashes removed. Everything else is a
 * constant, and the icon properties all return the same large image.
 */
using System.Configuration;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// This program as the Linux client. The web addresses come from the program's settings
    /// (appSettings "WebSiteUrl" and "UpdateUrl" in Client.exe.config).
    /// </summary>
    public class LinuxApplicationDescriptor : IApplicationDescriptor
    {
        /// <summary>
        /// Trimming the slash keeps every join single: a setting ending in "/" still yields
        /// ".../buy" rather than "...//buy". A missing key yields an empty base, so the addresses
        /// become bare paths such as "/buy".
        /// </summary>
        private static string WebSite => (ConfigurationManager.AppSettings["WebSiteUrl"] ?? string.Empty).TrimEnd('/');

        /// <summary>
        /// The update base follows the same rule; the feed, history and download addresses below
        /// all hang off it.
        /// </summary>
        private static string Update => (ConfigurationManager.AppSettings["UpdateUrl"] ?? string.Empty).TrimEnd('/');

        public IImage ApplicationIcon => ImageResources.ApplicationLarge;

        public IImage ApplicationLarge => ImageResources.ApplicationLarge;

        /// <summary>
        /// ApplicationManager.ApplicationName returns this while this descriptor is active; the
        /// no-space form is the one reused for the license product name and the local directory.
        /// </summary>
        public string ApplicationName => "Remote Desktop Manager";

        public string ApplicationNameNoSpace => "RemoteDesktopManager";

        public IImage ApplicationSmall => ImageResources.ApplicationLarge;

        public string ApplicationTag => "RDM";

        public IImage ApplicationTrayIcon => ImageResources.ApplicationLarge;

        public ApplicationType ApplicationType => ApplicationType.RemoteDesktopManager;

        public string ChangeHistoryUpdateBetaUrl => Update + "/history-beta.html";

        public string ChangeHistoryUpdateUrl => Update + "/history.html";

        public ApplicationSource ClientApplication => ApplicationSource.Linux;

        public ApplicationPlatform ClientPlatform => ApplicationPlatform.Linux;

        public IImage DashboardApplicationLarge => ImageResources.ApplicationLarge;

        public string DefaultExtension => ".rdm";

        /// <summary>
        /// Each entry uses the file-dialog form "description|pattern"; ImportFilter adds XML files
        /// as a second choice.
        /// </summary>
        public string[] DefaultFilter => new[] { "Remote Desktop Manager files (*.rdm)|*.rdm" };

        public string DefaultLayoutFileName => "RemoteDesktopManager.layout";

        public string ExecutableName => "Client.exe";

        public int HttpBrowserLinkerPort => 19443;

        public string[] ImportFilter => new[] { "Remote Desktop Manager files (*.rdm)|*.rdm", "XML files (*.xml)|*.xml" };

        public bool JumpSupported => false;

        public string LicenseProductName => "RemoteDesktopManager";

        public string LicenseProductVersion => "2020";

        public string LocalApplicationSubDirectory => "RemoteDesktopManager";

        public string ManifestEnterpriseImage => "enterprise.png";

        public string ManifestFreeImage => "free.png";

        /// <summary>
        /// The options, extension, layout and toolbar files share one base name and differ only by
        /// extension; DefaultLayoutFileName and OptionLayoutFileName are the same string.
        /// </summary>
        public string OptionBaseFileName => "RemoteDesktopManager";

        public string OptionExtensionFileName => "RemoteDesktopManager.ext";

        public string OptionFileName => "RemoteDesktopManager.cfg";

        public string OptionLayoutFileName => "RemoteDesktopManager.layout";

        public string OptionQuickToolbarFileName => "RemoteDesktopManager.toolbar";

        public string RegisterFreeHelpUrl => WebSite + "/help/register";

        /// <summary>
        /// Empty strings here, and in the tracking and update-program members, mark these values as
        /// unset for this descriptor.
        /// </summary>
        public string RegistryApplicationPath => string.Empty;

        public string RegistryPolicyPath => string.Empty;

        public string Tag => "RDM";

        public string TrackingCode => string.Empty;

        public string TrackingWebSite => WebSite;

        public string UpdateFeedBetaUrl => Update + "/version-beta.txt";

        public string UpdateFeedUrl => Update + "/version.txt";

        public string UpdateProgramExe => string.Empty;

        public string UpdateProgramUrl => Update + "/download";

        public string UpdateProgramVersion => string.Empty;

        public string WebSiteBuy => WebSite + "/buy";

        public string WebSiteChangeHistory => WebSite + "/history";

        public string WebSiteDownload => WebSite + "/download";

        public string WebSiteDownloadFree => WebSite + "/download/free";

        public string WebSiteFeatures => WebSite + "/features";

        public string WebSiteFollowUs => WebSite + "/follow";

        public string WebSiteFollowUsBlog => WebSite + "/blog";

        public string WebSiteFollowUsFacebook => WebSite + "/follow/facebook";

        public string WebSiteFollowUsLinkedIn => WebSite + "/follow/linkedin";

        public string WebSiteFollowUsSpiceworks => WebSite + "/follow/spiceworks";

        public string WebSiteFollowUsTwitter => WebSite + "/follow/twitter";

        public string WebSiteFollowUsYoutube => WebSite + "/follow/youtube";

        public string WebSiteForum => WebSite + "/forum";

        public string WebSiteHelp => WebSite + "/help";

        /// <summary>
        /// The home address is the trimmed base itself, with no path added.
        /// </summary>
        public string WebSiteHome => WebSite;

        public string WebSiteTranslationContribute => WebSite + "/translation/contribute";

        public string WebSiteTranslationManager => WebSite + "/translation";

        public string WebSiteTrial => WebSite + "/trial";

        public string WebSiteTwoFactorEmailHelp => WebSite + "/help/two-factor/email";

        public string WebSiteTwoFactorHelp => WebSite + "/help/two-factor";

        public string WebSiteTwoFactorSmsHelp => WebSite + "/help/two-factor/sms";

        public string WebSiteWhatsNew => WebSite + "/whats-new";

        /// <summary>
        /// Every entry type counts as valid for this descriptor.
        /// </summary>
        public bool IsValidConnectionType(ConnectionType connectionType)
        {
            return true;
        }

        /// <summary>
        /// Linux desktops associate files through .desktop entries that the package installs;
        /// nothing is set at run time.
        /// </summary>
        public void SetFileAssociation()
        {
        }
    }
}
