/*
 * Presents the program's options to shared code through IOptionService. Members backed by Option
 * read OptionManager.Options on every access, and their setters write into that same object, so
 * anything else reading the manager's options sees the change. Fixed members return a constant, a
 * default or an empty string. The few auto-properties keep their values on this instance only and
 * are never written into Option. LoadOptions and SaveOptions hand reading and writing to
 * OptionManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The options of OptionManager, which reads and writes the options file. The options this
    /// program has no setting for read as their defaults; those that can be set are kept for the
    /// session.
    /// </summary>
    public class DefaultOptionService : IOptionService
    {
        /// <summary>
        /// Re-read on each use instead of cached, so whatever object OptionManager.Options holds at
        /// that moment is the one read or written.
        /// </summary>
        private static Option Option => OptionManager.Options;

        public bool AllowTabArrangement => false;

        public bool AllowTabUndocking => false;

        public bool CheckForUpdateIncludeBeta => false;

        public AutoUpdateType CheckForUpdateType => default;

        /// <summary>
        /// Follows the runtime's default encoding rather than a stored option, so it can differ
        /// between machines and runtimes.
        /// </summary>
        public int CommandLineCodePage => System.Text.Encoding.Default.CodePage;

        /// <summary>
        /// Starts as an empty array, not null, so callers can enumerate it before anything sets it.
        /// </summary>
        public string[] ConnectionStatusReportSelectedStatusIDs { get; set; } = new string[0];

        /// <summary>
        /// Created up front so that a first read returns an object rather than null.
        /// </summary>
        public ConnectionCopyParameters CopyOptionParameters { get; set; } = new ConnectionCopyParameters();

        public bool CopyOptionResolveVariables { get; set; }

        public FtpApplication DefaultFtpApplication => FtpApplication.Filezilla;

        public WebBrowserApplication DefaultLogMeInApplication => WebBrowserApplication.None;

        public bool DefaultOpenEmbedded => true;

        public VNCType DefaultVNCApplication => default;

        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode => Option.DefaultVNCSelectDisplayMode;

        public WebBrowserApplication DefaultWebBrowserApplication => WebBrowserApplication.None;

        public bool DisableAppleScript => false;

        public bool DisableExecuteTypingMacroBalloon => false;

        public bool DisableFooterMac => false;

        public bool DisableMultiThreadLoading
        {
            get => Option.DisableMultiThreadLoading;
            // Writes straight into the shared Option object; it reaches the options file only
            // through a later SaveOptions.
            set => Option.DisableMultiThreadLoading = value;
        }

        public bool DisableRibbonMac => false;

        public RDPEngineMac EngineMac => default;

        public bool EnsurePasswordVaultManagerPresent => Option.EnsurePasswordVaultManagerPresent;

        public FreeRDPCodecLevel FreeRDPCodecLevel => Option.FreeRDPCodecLevel;

        public FreeRDPGatewayTransport FreeRDPGatewayTransport => default;

        public string GoogleAuthenticatorAccountNameOverride => string.Empty;

        public string HttpBrowserLinkerApplicationKey => string.Empty;

        public int KeePassDelay => 0;

        public int LogMeInProcessTime => 0;

        public int MRUPasswordPatternMaxItem => Option.MRUPasswordPatternMaxItem;

        public int NotificationExpiringDays => Option.NotificationExpiringDays;

        public int NotificationExpiringPassportDays
        {
            get => Option.NotificationExpiringPassportDays;
            set => Option.NotificationExpiringPassportDays = value;
        }

        public int NotificationExpiringSoftwareRenewalDays
        {
            get => Option.NotificationExpiringSoftwareRenewalDays;
            set => Option.NotificationExpiringSoftwareRenewalDays = value;
        }

        public int NotificationExpiringWarrantyDays => Option.NotificationExpiringWarrantyDays;

        public OfflineSecurity OfflineSecurity => Option.OfflineSecurity;

        public OptionExtension OptionExtension => OptionManager.OptionExtension;

        /// <summary>
        /// Returns the whole Option object as IOption, so a setting not listed here is read from
        /// the same instance the other members use.
        /// </summary>
        public IOption Options => Option;

        public PingConnectionMethod PingConnectionMethod
        {
            get => Option.PingConnectionMethod;
            set => Option.PingConnectionMethod = value;
        }

        public int PingTimeout
        {
            get => Option.PingTimeout;
            set => Option.PingTimeout = value;
        }

        public string RDPApplicationPathOverride => string.Empty;

        public string RemoteToolsCustomProxyServerHost => Option.RemoteToolsCustomProxyServerHost;

        public int RemoteToolsCustomProxyServerPort => Option.RemoteToolsCustomProxyServerPort;

        public RemoteCommandMode RemoteToolsMode => Option.RemoteToolsMode;

        public ScreenConnectVersion ScreenConnectVersion => default;

        /// <summary>
        /// Has no initialiser, so it starts as HostValue's default.
        /// </summary>
        public HostValue SelectHostByOption { get; set; }

        public int ServicesSearchTimeout => 0;

        public bool ShowTabsOnUndockedWindows => false;

        public bool UseSecretServerLegacyInterface => Option.UseSecretServerLegacyInterface;

        /// <summary>
        /// Asks the current Option object, so a level changed by reloading the options takes effect
        /// on the next call.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            return Option.IsDebugLevel(level);
        }

        public void LoadOptions()
        {
            OptionManager.LoadOptions();
        }

        /// <summary>
        /// forceSave defaults to false and is passed on as is.
        /// </summary>
        public void SaveOptions(bool forceSave = false)
        {
            OptionManager.SaveOptions(forceSave);
        }
    }
}
