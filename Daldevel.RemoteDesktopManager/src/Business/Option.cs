using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The user's options, kept in the options file.
    /// </summary>
    [Serializable]
    public partial class Option : IOption
    {
        [DefaultValue(false)]
        public bool AddAttachmentWithPrompt { get; set; }

        /// <summary>
        /// Seconds to wait for the agent of a jump session.
        /// </summary>
        [DefaultValue(30)]
        public int AgentConnectionTimeOut { get; set; } = 30;

        [DefaultValue(false)]
        public bool AllowMultipleConnectionPerSession { get; set; }

        [DefaultValue(false)]
        public bool ApplicationPasswordEncrypt { get; set; }

        [DefaultValue(false)]
        public bool AutoFocusItemOnTabSelect { get; set; }

        /// <summary>
        /// Whether selecting an entry in the tree brings its opened session's tab to the front.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoFocusTabOnItemSelect { get; set; }

        [DefaultValue(false)]
        public bool AutomaticallyOpenFileLocationAfterSessionRecording { get; set; }

        /// <summary>
        /// Whether the program locks itself when the computer goes to sleep.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoLockOnStandby { get; set; }

        /// <summary>
        /// Whether the program locks itself when the user's desktop session is locked.
        /// </summary>
        [DefaultValue(false)]
        public bool AutoLockOnWindowsLock { get; set; }

        [DefaultValue(false)]
        public bool AutoRefreshTodo { get; set; }

        [DefaultValue(false)]
        public bool CaseSensitiveFilter { get; set; }

        [DefaultValue(true)]
        public bool CheckForUpdateAtStartup { get; set; } = true;

        [DefaultValue("")]
        public string CheckForUpdateVersionToSkip { get; set; } = string.Empty;

        /// <summary>
        /// Whether the program asks before it closes.
        /// </summary>
        [DefaultValue(false)]
        public bool ConfirmExit { get; set; }

        /// <summary>
        /// The language of the user interface (a culture name such as "en"); empty for the
        /// system's language. It takes effect at the next start.
        /// </summary>
        [DefaultValue("")]
        public string CurrentLanguage { get; set; } = string.Empty;

        [DefaultValue(DebugLevel.Error)]
        public DebugLevel DebugLevel { get; set; } = DebugLevel.Error;

        /// <summary>
        /// What opening a credential entry does when the entry itself says Default.
        /// </summary>
        [DefaultValue(CredentialEntryAction.Default)]
        public CredentialEntryAction DefaultCredentialEntryAction { get; set; }

        [DefaultValue(GroupEntryAction.Default)]
        public GroupEntryAction DefaultGroupEntryAction { get; set; }

        /// <summary>
        /// Which display of a server with several a VNC/ARD entry shows when the entry says
        /// Default.
        /// </summary>
        [DefaultValue(VNCSelectDisplayMode.Primary)]
        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; set; } = VNCSelectDisplayMode.Primary;

        [DefaultValue("")]
        public string DefaultSaveAsDocumentPath { get; set; } = string.Empty;

        public List<string> DeleteOnStartUp { get; set; } = new List<string>();

        [DefaultValue(false)]
        public bool DisableAutoUpdate { get; set; }

        /// <summary>
        /// Whether entries can't be moved by dragging them in the tree.
        /// </summary>
        [DefaultValue(false)]
        public bool DisableDragAndDrop { get; set; }

        [DefaultValue(false)]
        public bool DisableHttpLinker { get; set; }

        [DefaultValue(false)]
        public bool DisableHttpLinkerPrivateVault { get; set; }

        [DefaultValue(false)]
        public bool DisableMultiThreadLoading { get; set; }

        [DefaultValue(false)]
        public bool DisableOfflineMultiThread { get; set; }

        [DefaultValue(false)]
        public bool DisableSmartAutoExpandFilter { get; set; }

        [DefaultValue(false)]
        public bool DisableStackTrace { get; set; }

        [DefaultValue(false)]
        public bool EnableOfflineReadWriteLocks { get; set; }

        [DefaultValue("")]
        public string EncryptionInfo { get; set; } = string.Empty;

        [DefaultValue(false)]
        public bool EnsurePasswordVaultManagerPresent { get; set; }

        [DefaultValue(false)]
        public bool FilterIgnoreDiacriticalMarks { get; set; }

        /// <summary>
        /// The graphics codecs of RDP entries whose level is Inherited; Inherited here offers
        /// them all.
        /// </summary>
        [DefaultValue(FreeRDPCodecLevel.Inherited)]
        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }

        [DefaultValue(FilterLocation.Default)]
        public FilterLocation FilterLocation { get; set; }

        /// <summary>
        /// The most items the navigation filter lists; 0 for no limit.
        /// </summary>
        [DefaultValue(0)]
        public int FilterMaxItem { get; set; }

        [DefaultValue(NavigationFilterMode.Default)]
        public NavigationFilterMode FilterMode { get; set; }

        [DefaultValue(DefaultBoolean.Default)]
        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; } = DefaultBoolean.Default;

        [DefaultValue(false)]
        public bool IncludeAddressInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeAlternateHostInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCellInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCityInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCompanyInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactNameInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactReferenceInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeContactsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCountryInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCredentialsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCustomerNumberInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeCustomInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDataEntryInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDescriptionInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDocumentsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeDomainInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeEmailInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiredEntryInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiredPassportInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiredSoftwareRenewalInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiredWarrantyInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiringEntryInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiringPassportInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiringSoftwareRenewalInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeExpiringWarrantyInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeFaxInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeGroupContentInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeGroupInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeHostInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationDomainInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationIPInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationNotesInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeInformationSiteInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeKeywordInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludePhoneInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeSerialInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeServiceTagInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeSessionsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeSessionToolsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeShortcutsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeStateInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeStatusMessageInReport { get; set; }

        [DefaultValue(false)]
        public bool IncludeSubConnectionsInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeSyncInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeTypeInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeUrlInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeUserNameInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeVPNInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeWorkPhoneInFilter { get; set; }

        [DefaultValue(false)]
        public bool IncludeZipCodeInFilter { get; set; }

        public InventoryOption Inventory { get; set; } = new InventoryOption();

        /// <summary>
        /// Whether LastPass is signed in to as its desktop program rather than as its browser
        /// extension.
        /// </summary>
        [DefaultValue(false)]
        public bool LastPassIsDesktopMode { get; set; }

        [DefaultValue(LastPassTwoFactorAuthenticationTrustMode.Never)]
        public LastPassTwoFactorAuthenticationTrustMode LastPassTwoFactorTrustMode { get; set; }

        /// <summary>
        /// Settings kept beside the options proper (see OptionExtension).
        /// </summary>
        public OptionExtension OptionExtension { get; set; } = new OptionExtension();

        [DefaultValue(LocalLogRecordType.Default)]
        public LocalLogRecordType LocalLogRecord { get; set; }

        [DefaultValue(LogConnectionType.Default)]
        public LogConnectionType LogConnection { get; set; }

        /// <summary>
        /// How many recently used entries are kept.
        /// </summary>
        [DefaultValue(10)]
        public int MRUMaxItem { get; set; } = 10;

        /// <summary>
        /// How many recent password patterns are kept.
        /// </summary>
        public int MRUPasswordPatternMaxItem => 10;

        [DefaultValue(30)]
        public int NotificationExpiringPassportDays { get; set; } = 30;

        [DefaultValue(7)]
        public int NotificationTodoDueDays { get; set; } = 7;

        [DefaultValue(OfflineEngineType.Default)]
        public OfflineEngineType OfflineEngineType { get; set; }

        /// <summary>
        /// The password of the offline copy, for this run only: never written to the file.
        /// </summary>
        [XmlIgnore]
        public SecureString OfflinePassword { get; set; }

        [DefaultValue(OfflineSecurity.CleartextPassword)]
        public OfflineSecurity OfflineSecurity { get; set; }

        public List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; } = new List<PasswordConfiguration>();

        [DefaultValue(PingConnectionMethod.Default)]
        public PingConnectionMethod PingConnectionMethod { get; set; }

        /// <summary>
        /// Milliseconds to wait for a ping answer.
        /// </summary>
        [DefaultValue(1000)]
        public int PingTimeout { get; set; } = 1000;

        /// <summary>
        /// Whether the user is asked to pick another credential when the private vault search of
        /// an entry finds none.
        /// </summary>
        /// <summary>
        /// The user's own personal credentials, used by the entries set to take them; null until
        /// the user sets them.
        /// </summary>
        public CredentialsConnection MyPersonalCredentials { get; set; }

        [DefaultValue(false)]
        public bool PromptForCredentialsOnEmptyPrivateVaultSearchResult { get; set; }

        /// <summary>
        /// When the program first started for this user; set only when the options file is first
        /// written, so an options file without it has no free period left.
        /// </summary>
        public DateTime InstallationDate { get; set; }

        /// <summary>
        /// How the tree shows that an entry connects through a jump host.
        /// </summary>
        [DefaultValue(JumpDisplayClue.None)]
        public JumpDisplayClue JumpDisplayClue { get; set; } = JumpDisplayClue.None;

        [DefaultValue(LinuxUITheme.Light)]
        public LinuxUITheme LinuxTheme { get; set; }

        /// <summary>
        /// Whether the tree lists the credential entries among the sessions.
        /// </summary>
        [DefaultValue(true)]
        public bool LoadCredentialsInSessions { get; set; } = true;

        /// <summary>
        /// Whether the tree lists the session tools among the sessions.
        /// </summary>
        [DefaultValue(true)]
        public bool LoadSessionToolInSessions { get; set; } = true;

        [DefaultValue(true)]
        public bool LoadSubConnectionInTreeView { get; set; } = true;

        /// <summary>
        /// How many days before an entry's expiration date it is reported as expiring (none below
        /// 1).
        /// </summary>
        [DefaultValue(30)]
        public int NotificationExpiringDays { get; set; } = 30;

        /// <summary>
        /// How many days before a software licence's renewal date it is reported as expiring
        /// (none below 1).
        /// </summary>
        [DefaultValue(30)]
        public int NotificationExpiringSoftwareRenewalDays { get; set; } = 30;

        /// <summary>
        /// How many days before the end of a hardware warranty it is reported as expiring (none
        /// below 1).
        /// </summary>
        [DefaultValue(30)]
        public int NotificationExpiringWarrantyDays { get; set; } = 30;

        [DefaultValue(false)]
        public bool PromptForOfflineAccess { get; set; }

        /// <summary>
        /// The address of the online service.
        /// </summary>
        public string RDMOUrl { get; set; } = System.Configuration.ConfigurationManager.AppSettings["RDMOUrl"] ?? string.Empty;

        [DefaultValue("")]
        public string RegistrationName { get; set; } = string.Empty;

        [DefaultValue("")]
        public string RegistrationSerial { get; set; } = string.Empty;

        /// <summary>
        /// The remote management server used when RemoteToolsMode is CustomProxyServer.
        /// </summary>
        [DefaultValue("")]
        public string RemoteToolsCustomProxyServerHost { get; set; } = string.Empty;

        [DefaultValue(0)]
        public int RemoteToolsCustomProxyServerPort { get; set; }

        /// <summary>
        /// Where remote commands run from when neither the entry nor its data source says.
        /// </summary>
        [DefaultValue(RemoteCommandMode.Local)]
        public RemoteCommandMode RemoteToolsMode { get; set; } = RemoteCommandMode.Local;

        /// <summary>
        /// The size of the remote desktop of RDP entries whose size is Default; Default here is
        /// the size of the session's tab.
        /// </summary>
        [DefaultValue(ScreenSize.Default)]
        public ScreenSize RDPDisplaySize { get; set; }

        [DefaultValue(RDPLogOffMacroType.Command)]
        public RDPLogOffMacroType RDPLogOffMacroType { get; set; }

        /// <summary>
        /// How RDP entries whose sizing mode is Inherited fit their tab.
        /// </summary>
        [DefaultValue(RDPScreenSizingMode.Fill)]
        public RDPScreenSizingMode RDPScreenSizingMode { get; set; } = RDPScreenSizingMode.Fill;

        /// <summary>
        /// Whether RDP entries that inherit the choice type characters as Unicode rather than as
        /// key scan codes.
        /// </summary>
        [DefaultValue(DefaultBoolean.Inherited)]
        public DefaultBoolean RDPSendInputAsUnicode { get; set; } = DefaultBoolean.Inherited;

        [DefaultValue(true)]
        public bool RibbonExpanded { get; set; } = true;

        [DefaultValue("")]
        public string RoboFormDevideId { get; set; } = string.Empty;

        /// <summary>
        /// The advanced searches the user saved (AdvancedSearchManager).
        /// </summary>
        public List<SearchItemParameters> SavedSearchItemParametersList { get; set; } = new List<SearchItemParameters>();

        [XmlIgnore]
        public SearchItemParameters[] SavedSearchItemParametersArray => this.SavedSearchItemParametersList.ToArray();

        [DefaultValue(SecretServerVersion.Default)]
        public SecretServerVersion SecretServerVersion { get; set; }

        /// <summary>
        /// The session tools set up by the user.
        /// </summary>
        public List<OptionSessionTool> SessionTools { get; set; } = new List<OptionSessionTool>();

        [DefaultValue(false)]
        public bool ShowDeprecatedDataSource { get; set; }

        /// <summary>
        /// How the tree marks the icons of shortcut entries.
        /// </summary>
        [DefaultValue(ShortcutOverlayMode.Show)]
        public ShortcutOverlayMode ShortcutOverlayMode { get; set; } = ShortcutOverlayMode.Show;

        [DefaultValue(false)]
        public bool ShowTreeViewGroupLast { get; set; }

        // The colours of the terminal sessions ("#rrggbb"): the text, the background, the cursor,
        // and the sixteen ANSI colours, normal and bright.

        [DefaultValue("#00FF00")]
        public string SSHTerminalColorCursorBackground { get; set; } = "#00FF00";

        [DefaultValue("#000000")]
        public string SSHTerminalColorCursorForeground { get; set; } = "#000000";

        [DefaultValue("#000000")]
        public string SSHTerminalColorDefaultBackground { get; set; } = "#000000";

        [DefaultValue("#BBBBBB")]
        public string SSHTerminalColorDefaultForeground { get; set; } = "#BBBBBB";

        [DefaultValue("#555555")]
        public string SSHTerminalColorBrightBlack { get; set; } = "#555555";

        [DefaultValue("#5555FF")]
        public string SSHTerminalColorBrightBlue { get; set; } = "#5555FF";

        [DefaultValue("#55FFFF")]
        public string SSHTerminalColorBrightCyan { get; set; } = "#55FFFF";

        [DefaultValue("#55FF55")]
        public string SSHTerminalColorBrightGreen { get; set; } = "#55FF55";

        [DefaultValue("#FF55FF")]
        public string SSHTerminalColorBrightMagenta { get; set; } = "#FF55FF";

        [DefaultValue("#FF5555")]
        public string SSHTerminalColorBrightRed { get; set; } = "#FF5555";

        [DefaultValue("#FFFFFF")]
        public string SSHTerminalColorBrightWhite { get; set; } = "#FFFFFF";

        [DefaultValue("#FFFF55")]
        public string SSHTerminalColorBrightYellow { get; set; } = "#FFFF55";

        [DefaultValue("#000000")]
        public string SSHTerminalColorNormalBlack { get; set; } = "#000000";

        [DefaultValue("#0000BB")]
        public string SSHTerminalColorNormalBlue { get; set; } = "#0000BB";

        [DefaultValue("#00BBBB")]
        public string SSHTerminalColorNormalCyan { get; set; } = "#00BBBB";

        [DefaultValue("#00BB00")]
        public string SSHTerminalColorNormalGreen { get; set; } = "#00BB00";

        [DefaultValue("#BB00BB")]
        public string SSHTerminalColorNormalMagenta { get; set; } = "#BB00BB";

        [DefaultValue("#BB0000")]
        public string SSHTerminalColorNormalRed { get; set; } = "#BB0000";

        [DefaultValue("#BBBBBB")]
        public string SSHTerminalColorNormalWhite { get; set; } = "#BBBBBB";

        [DefaultValue("#BBBB00")]
        public string SSHTerminalColorNormalYellow { get; set; } = "#BBBB00";

        public TerminalOption Terminal { get; set; } = new TerminalOption();

        /// <summary>
        /// What the terminal sessions put on the clipboard when text is copied.
        /// </summary>
        [DefaultValue(TerminalCopyMode.Default)]
        public TerminalCopyMode TerminalCopyMode { get; set; } = TerminalCopyMode.Default;

        [DefaultValue(false)]
        public bool UseClassicDashboardOverview { get; set; }

        [DefaultValue(false)]
        public bool UseSecretServerLegacyInterface { get; set; }

        /// <summary>
        /// The user's own $VARIABLES$, resolved in every entry and global text.
        /// </summary>
        public OptionVariable[] VariablesArray { get; set; } = new OptionVariable[0];

        [DefaultValue(false)]
        public bool WakeOnLanAutoCloseMessage { get; set; }

        [DefaultValue(5)]
        public int WakeOnLanAutoCloseMessageSeconds { get; set; } = 5;

        /// <summary>
        /// The session tool with this ID; null when there is none.
        /// </summary>
        public OptionSessionTool FindSessionTool(string id)
        {
            return this.SessionTools?.FirstOrDefault(t => string.Equals(t.ID, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether a database data source may be used before its database is upgraded to this
        /// program's version.
        /// </summary>
        [DefaultValue(false)]
        public bool AllowNonUpgradedDataSource { get; set; }

        /// <summary>
        /// Whether log lines of this level are written: errors, warnings and information always,
        /// the others when the options ask for that level or for verbose logging.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            switch (level)
            {
                case DebugLevel.Error:
                case DebugLevel.Warning:
                case DebugLevel.Information:
                    return true;
                default:
                    return this.DebugLevel == level || this.DebugLevel == DebugLevel.Verbose;
            }
        }

        /// <summary>
        /// Whether profiler lines of this level are written: all of them at the verbose debug
        /// level, the lighter ones (Low, Local) at the debug level, the data ones at the data
        /// level; none otherwise.
        /// </summary>
        public bool IsProfilerLevel(ProfilerLevel level)
        {
            switch (this.DebugLevel)
            {
                case DebugLevel.Verbose:
                    return true;
                case DebugLevel.Debug:
                    return level == ProfilerLevel.Low || level == ProfilerLevel.Local;
                case DebugLevel.Data:
                    return level == ProfilerLevel.Data;
                default:
                    return false;
            }
        }
    }
}
