/*
 * Declares application options. Most members are read-only values. Nine, including the ping
 * settings, the copy options, two notification day counts and DisableMultiThreadLoading, also have
 * setters. The interface also exposes the whole IOption object and the LoadOptions and SaveOptions
 * calls.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOptionService : IService
    {
        bool AllowTabArrangement { get; }

        bool AllowTabUndocking { get; }

        bool CheckForUpdateIncludeBeta { get; }
        AutoUpdateType CheckForUpdateType { get; }

        int CommandLineCodePage { get; }

        /// <summary>
        /// This member is settable through the interface, unlike most members here.
        /// </summary>
        string[] ConnectionStatusReportSelectedStatusIDs { get; set; }

        ConnectionCopyParameters CopyOptionParameters { get; set; }

        bool CopyOptionResolveVariables { get; set; }

        FtpApplication DefaultFtpApplication { get; }

        WebBrowserApplication DefaultLogMeInApplication { get; }

        bool DefaultOpenEmbedded { get; }

        VNCType DefaultVNCApplication { get; }

        VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; }

        WebBrowserApplication DefaultWebBrowserApplication { get; }

        bool DisableAppleScript { get; }

        bool DisableExecuteTypingMacroBalloon { get; }

        bool DisableFooterMac { get; }

        bool DisableMultiThreadLoading { get; set; }

        bool DisableRibbonMac { get; }

        RDPEngineMac EngineMac { get; }

        bool EnsurePasswordVaultManagerPresent { get; }

        FreeRDPCodecLevel FreeRDPCodecLevel { get; }

        FreeRDPGatewayTransport FreeRDPGatewayTransport { get; }

        string GoogleAuthenticatorAccountNameOverride { get; }

        string HttpBrowserLinkerApplicationKey { get; }

        int KeePassDelay { get; }

        int LogMeInProcessTime { get; }

        int MRUPasswordPatternMaxItem { get; }

        /// <summary>
        /// Of the four notification day counts, only the passport and software renewal counts have
        /// setters.
        /// </summary>
        int NotificationExpiringDays { get; }

        int NotificationExpiringPassportDays { get; set; }

        int NotificationExpiringSoftwareRenewalDays { get; set; }

        int NotificationExpiringWarrantyDays { get; }

        OfflineSecurity OfflineSecurity { get; }

        OptionExtension OptionExtension { get; }

        /// <summary>
        /// Returns the IOption object itself, alongside the separate properties that surface
        /// individual values.
        /// </summary>
        IOption Options { get; }

        /// <summary>
        /// PingConnectionMethod and PingTimeout are both settable, so a caller can change the
        /// method and the timeout together.
        /// </summary>
        PingConnectionMethod PingConnectionMethod { get; set; }

        int PingTimeout { get; set; }

        string RDPApplicationPathOverride { get; }

        string RemoteToolsCustomProxyServerHost { get; }

        /// <summary>
        /// The port is an int that pairs with the string host declared above it.
        /// </summary>
        int RemoteToolsCustomProxyServerPort { get; }
        
        RemoteCommandMode RemoteToolsMode { get; }

        ScreenConnectVersion ScreenConnectVersion { get; }

        HostValue SelectHostByOption { get; set; }

        int ServicesSearchTimeout { get; }

        bool ShowTabsOnUndockedWindows { get; }

        bool UseSecretServerLegacyInterface { get; }

        bool IsDebugLevel(DebugLevel level);

        void LoadOptions();

        /// <summary>
        /// forceSave defaults to false when it is omitted.
        /// </summary>
        void SaveOptions(bool forceSave = false);
    }
}
