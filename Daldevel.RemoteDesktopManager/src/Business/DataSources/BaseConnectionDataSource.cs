/*
 * Provides the shared base for connection data sources. It holds one data source's serialized
 * settings and keeps secrets in encrypted Safe string properties, exposing them through decrypting
 * wrappers marked XmlIgnore. It also supplies virtual defaults for capabilities, storage, caching
 * and two-factor hooks that derived types can override. The constructor builds the sub data
 * sources through virtual factory methods and points each one's Parent back at this instance.
 * Offline behavior comes from three Allow flags that the OfflineMode property reads and writes as
 * one value. Much of the logic reads global services such as DataSourceService, ConnectionService
 * and OfflineManager, so results depend on which data source is currently active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.Analytics.EventInfos.DataSource;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Utils;
using Daldevel.Resources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Abstract: a derived type must supply the images, category, type, usage, SVG and type names,
    /// and the storage members GetConnections, SaveConnection and DeleteConnection. Every other
    /// member has a working default here.
    /// </summary>
    public abstract class BaseConnectionDataSource : IConnectionDataSource, IImageItem, IDisposable
    {
        #region Variables
        /// <summary>
        /// Highest possible connection cache version: eight bytes, each set to 255.
        /// </summary>
        public static readonly byte[] MaxVersion = new byte[8] { 255, 255, 255, 255, 255, 255, 255, 255 };
        /// <summary>
        /// Lowest connection cache version: eight bytes left at their default of zero.
        /// ConnectionCacheVersion returns it whenever no usable cached version applies.
        /// </summary>
        public static readonly byte[] MinVersion = new byte[8];
        /// <summary>
        /// Backing field for ConnectionCacheID; the getter hides it when intelligent caching is
        /// off.
        /// </summary>
        private string connectionCacheId;
        /// <summary>
        /// Backing field for ConnectionCacheVersion; it may be null, in which case the getter
        /// substitutes MinVersion.
        /// </summary>
        private byte[] connectionCacheVersion;
        /// <summary>
        /// Lazily built cache of the offline password hash, filled by OfflinePassword and cleared
        /// only by ResetOfflinePassword.
        /// </summary>
        private SecureString connectionPassword;
        /// <summary>
        /// Nesting depth of BeginBatch/EndBatch pairs; EndBatch clamps it so it does not go below
        /// zero.
        /// </summary>
        private int isInBatchCount;
        private bool isOffline;
        /// <summary>
        /// Written only by the IsReady setter, which ORs in the new value, so once true it stays
        /// true for this instance.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// Protected groups remembered by ExtractProtectedGroups so that InjectProtectedGroups can
        /// add them back; ResetConnectionCache clears it.
        /// </summary>
        private Connection[] protectedGroups;
        private string repositoryId;
        /// <summary>
        /// Raw stored value; the SessionCachingType getter maps the deprecated EnabledDeprecated
        /// value to IntelligentCaching on read.
        /// </summary>
        private SessionCachingType sessionCachingType;
        #endregion

        #region Properties
        [DefaultValue(DefaultBoolean.NotSet)]
        public DefaultBoolean AllowCustomImage { get; set; }

        public virtual bool AllowCustomImageDefaultValue { get { return true; } }

        public virtual bool AllowDataSourceSettingsHistory { get { return false; } }

        [DefaultValue(true)]
        public bool AllowOfflineCaching { get; set; }

        [DefaultValue(false)]
        public bool AllowOfflineEdit { get; set; }

        [DefaultValue(false)]
        public bool AllowOfflineMode { get; set; }

        [DefaultValue(false)]
        public bool AlwaysAskForPassword { get; set; }

        /// <summary>
        /// Set only by CreateSubConnection at construction and excluded from XML, so each
        /// deserialized or cloned instance gets a fresh sub data source from the factory method.
        /// </summary>
        [XmlIgnore]
        public AttachmentSubDataSource Attachment { get; private set; }

        public virtual bool AttachmentHistorySupported { get { return false; } }

        [DefaultValue("")]
        public string AuthAnvilHost { get; set; }

        [DefaultValue("")]
        public string AuthAnvilSiteId { get; set; }

        public virtual bool AuthenticationWithActiveDirectory { get { return false; } }

        public virtual bool AuthenticationWithAzureAD { get { return false; } }

        [DefaultValue(false)]
        public bool AutoGoOffline { get; set; }

        [DefaultValue(0)]
        public int AutoRefreshInterval { get; set; }

        [DefaultValue(false)]
        public bool BackupConfirmed { get; set; }

        [DefaultValue(BackupConnectionType.Manual)]
        public BackupConnectionType BackupConnectionType { get; set; }

        [DefaultValue("")]
        public string BackupDirectory { get; set; }

        public virtual bool BackupEnabled { get { return false; } }

        [DefaultValue("")]
        public string BackupFileName { get; set; }

        /// <summary>
        /// Plain-text view of SafeBackupMasterkey, which is the value actually serialized. Reading
        /// decrypts with Key(), and writing encrypts. An empty Safe value reads back as an empty
        /// string without calling the decryptor, and assigning null or empty stores an empty string
        /// rather than an encrypted empty value.
        /// </summary>
        [XmlIgnore]
        public string BackupMasterkey
        {
            get
            {
                return String.IsNullOrEmpty(SafeBackupMasterkey)
                    ? String.Empty
                    : BusinessManager.EncryptionService.DecryptBasic(SafeBackupMasterkey, Key());
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    SafeBackupMasterkey = String.Empty;
                    return;
                }

                SafeBackupMasterkey = BusinessManager.EncryptionService.EncryptBasic(value, Key());
            }
        }

        [DefaultValue(DataSourceVPNType.All)]
        public DataSourceVPNType BeforeConnectDataSourceVPNType { get; set; }

        [DefaultValue("")]
        public string BeforeConnectVPNDomain { get; set; }

        [DefaultValue("")]
        public string BeforeConnectVPNFileName { get; set; }

        [DefaultValue(false)]
        public bool BeforeConnectVPNOverrideCredentials { get; set; }

        /// <summary>
        /// Same encrypt-on-write, decrypt-on-read pattern over SafeBeforeConnectVPNPassword, but
        /// through EncryptionManager rather than BusinessManager.EncryptionService. The getter and
        /// setter use the same helper and key, so a stored value round-trips.
        /// </summary>
        [XmlIgnore]
        public string BeforeConnectVPNPassword
        {
            get
            {
                return string.IsNullOrEmpty(this.SafeBeforeConnectVPNPassword)
                    ? string.Empty
                    : EncryptionManager.DecryptBasic(this.SafeBeforeConnectVPNPassword, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafeBeforeConnectVPNPassword = String.Empty;
                    return;
                }

                this.SafeBeforeConnectVPNPassword = EncryptionManager.EncryptBasic(value, Key()); 
            }
        }

        [DefaultValue("")]
        public string BeforeConnectVPNUsername { get; set; }

        #region Caching

        /// <summary>
        /// Intelligent caching needs both the type's capability (SupportIntelligentCaching) and the
        /// configured SessionCachingType. The base type reports no support, so caching stays off
        /// unless a derived type enables it.
        /// </summary>
        public virtual bool CachingEnabled
        {
            get { return SupportIntelligentCaching && SessionCachingType == SessionCachingType.IntelligentCaching; }
        }

        public virtual ClearTextPasswordMode ClearTextPasswordMode { get { return ClearTextPasswordMode.None; } }

        /// <summary>
        /// Reads as empty whenever caching is disabled, even if an ID is stored. Assigning null or
        /// empty generates a new GUID, so ResetConnectionCache ends up with a fresh ID rather than
        /// an empty one.
        /// </summary>
        [XmlIgnore]
        public string ConnectionCacheID
        {
            get { return CachingEnabled ? connectionCacheId : string.Empty; }
            set { connectionCacheId = string.IsNullOrEmpty(value) ? Guid.NewGuid().ToString() : value; }
        }

        /// <summary>
        /// Falls back to MinVersion when caching is off or nothing has been stored, so callers such
        /// as VersionEqual and CreateDataSourceAnalysis always get a non-null eight-byte array in
        /// those cases.
        /// </summary>
        [XmlIgnore]
        public byte[] ConnectionCacheVersion
        {
            get
            {
                if (!CachingEnabled)
                    return MinVersion;

                if (connectionCacheVersion == null)
                    return MinVersion;

                return connectionCacheVersion;
            }
            set { connectionCacheVersion = value; }
        }

        [XmlIgnore]
        public List<global::System.Tuple<Connection, bool>> ConnectionsResult { get; set; }

        #endregion

        /// <summary>
        /// Three cases: when this instance is the active data source, it uses the already loaded
        /// settings' time zone; when the application is offline, it uses local machine time;
        /// otherwise it fetches this source's settings through GetDataSourceSettings to read the
        /// zone.
        /// </summary>
        public virtual DateTime CurrentTimezoneTime
        {
            get
            {
                if (DataSourceService.DataSource.ID == ID) 
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, DataSourceService.DataSourceSettings.SelectedTimeZone);
                if (OfflineManager.IsOffline) 
                    return DateTime.Now;

                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.GetDataSourceSettings().SelectedTimeZone);
            }
        }

        public virtual DateTime CurrentUtcTime
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// While offline, while the active source is going online, before the service is ready, or
        /// without an Upgrader, the offline engine's stored version is returned. Otherwise the live
        /// version from Upgrader is returned and copied into the offline engine when it differs, so
        /// a later offline read reports the same number.
        /// </summary>
        [XmlIgnore]
        public virtual int DatabaseVersion
        {
            get
            {
                if (OfflineManager.IsOffline || DataSourceService.DataSource.IsGoingOnline || !DataSourceService.IsReady || Upgrader == null)
                    return OfflineEngine.DatabaseVersion;

                var version = Upgrader.DatabaseVersion;
                if (OfflineEngine.DatabaseVersion != version)
                    OfflineEngine.DatabaseVersion = version;

                return version;
            }
        }

        [DefaultValue("")]
        public virtual string DBID { get; set; }

        [XmlIgnore]
        public virtual bool DefaultSettingsRequired { get { return true; } }

        /// <summary>
        /// Description and DisplayText both go through ToString, so they carry the offline suffix;
        /// DisplayName is the bare Name.
        /// </summary>
        public virtual string Description { get { return ToString(); } }

        [DefaultValue(false)]
        public bool DisableLock { get; set; }

        [DefaultValue(false)]
        public bool DisableRevealPassword { get; set; }

        public string DisplayName { get { return Name; } }

        public string DisplayText { get { return ToString(); } }

        [DefaultValue("")]
        public string Duo { get; set; }

        [DefaultValue("")]
        public string DuoApiHostname { get; set; }

        [XmlIgnore]
        public string DuoIntegrationKey
        {
            get
            {
                return String.IsNullOrEmpty(SafeDuoIntegrationKey)
                    ? String.Empty
                    : BusinessManager.EncryptionService.DecryptBasic(SafeDuoIntegrationKey, Key());
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    SafeDuoIntegrationKey = String.Empty;
                    return;
                }

                SafeDuoIntegrationKey = BusinessManager.EncryptionService.EncryptBasic(value, Key());
            }
        }

        [XmlIgnore]
        public string DuoSecretKey
        {
            get
            {
                return String.IsNullOrEmpty(SafeDuoSecretKey)
                    ? String.Empty
                    : BusinessManager.EncryptionService.DecryptBasic(SafeDuoSecretKey, Key());
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    SafeDuoSecretKey = String.Empty;
                    return;
                }

                SafeDuoSecretKey = BusinessManager.EncryptionService.EncryptBasic(value, Key());
            }
        }

        [DefaultValue("")]
        public string DuoUsername { get; set; }

        [XmlIgnore]
        public DynamicSubDataSource Dynamic { get; private set; }

        public DataSourceFilters Filters { get; set; }

        [DefaultValue("")]
        public string GoogleAuthenticator { get; set; }

        [XmlIgnore]
        public HandbookSubDataSource Handbook { get; private set; }

        [DefaultValue(false)]
        public bool HasPromptedForMasterKey { get; set; }

        /// <summary>
        /// True only when TwoFactorInfo exists and its type is not None. The constructor sets None,
        /// so a new instance reports false until configured.
        /// </summary>
        public bool HasTwoFactorConfigured
        {
            get
            {
                if (this.TwoFactorInfo != null && this.TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None)
                    return true;

                return false;
            }
        }

        [XmlIgnore]
        public bool HasVerifiedPromptForOfflineMode { get; set; }

        public Guid ID { get; set; }

        [XmlIgnore]
        public InformationSubDataSource Information { get; private set; }

        public virtual bool IsAdvancedDataSource { get { return false; } }

        [XmlIgnore]
        public virtual bool IsAuthenticated { get { return DataSourceAuthenticationManager.IsAuthenticated(this); } }

        public virtual bool IsAuthenticateSupported { get { return false; } }

        public virtual bool IsAutoRefreshSupported { get { return AutoRefreshInterval > 0; } }

        public virtual bool IsConnectionDataSource { get { return true; } }

        public virtual bool IsCustomOffline { get { return false; } }

        public virtual bool IsCustomOfflineModeAvailable { get { return false; } }

        public virtual bool IsDataSourceSettingsSupported { get { return true; } }

        [DefaultValue(false)]
        public bool IsDefault { get; set; }

        public virtual bool IsDeprecated { get { return false; } }

        public virtual bool IsDisableSqlUserManagementSupported { get { return false; } }

        public virtual bool IsDuplicateFolderRemovalSupported { get { return false; } }

        public virtual bool IsEnterpriseDataSource { get { return DataSourceUsage == DataSourceUsage.Enterprise; } }

        public virtual bool IsExpired { get { return false; } }

        [XmlIgnore]
        public bool IsGoingOnline { get; set; }

        public bool IsInBatch { get { return isInBatchCount > 0; } }

        public virtual bool IsIndexRebuildSupported { get { return false; } }

        public virtual bool IsInternal { get { return false; } }

        /// <summary>
        /// Live means this exact instance is in DataSourceService.DataSources. The cast to object
        /// forces a reference comparison, so an equal copy such as one made by Clone does not
        /// count.
        /// </summary>
        public bool IsLive
        {
            get
            {
                foreach (var ds in DataSourceService.DataSources)
                {
                    if ((object)ds == this)
                        return true;
                }

                return false;
            }
        }

        [XmlIgnore]
        public virtual bool IsLogged { get; set; }

        /// <summary>
        /// Assigning also passes the value to IsReady, where only true has any effect.
        /// OfflineChanged runs only when the value actually changes, so setting the same value
        /// twice raises the hook once.
        /// </summary>
        [XmlIgnore]
        public bool IsOffline
        {
            get
            {
                return isOffline;
            }
            set
            {
                var original = isOffline;
                isOffline = value;
                IsReady = value;

                if (original != value)
                    OfflineChanged();
            }
        }

        [XmlIgnore]
        public bool IsOfflineCacheDirty { get; set; }

        [XmlIgnore]
        public bool IsOfflineInitialized { get; set; }

        [DefaultValue(false)]
        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// Ready if the sticky flag was ever set or the source is logged in. The setter ORs, so
        /// assigning false does not clear readiness.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsReady
        {
            get { return isReady || IsLogged; }
            set { isReady |= value; }
        }

        public bool IsSecuritySupported { get { return Security.IsSupported; } }

        public virtual bool IsServerBackupSupported { get { return false; } }

        public bool IsTwoFactorAvailable
        {
            get
            {
                if (this.TwoFactorInfo.IsAvailable)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Once UnlockTwoFactor has succeeded the source is not locked; a missing TwoFactorInfo
        /// also counts as unlocked. Otherwise it is locked when two-factor is available for it.
        /// </summary>
        public bool IsTwoFactorLocked
        {
            get
            {
                if (this.IsTwoFactorChecked)
                    return false;

                if (this.TwoFactorInfo == null)
                    return false;

                if (this.TwoFactorInfo.IsAvailable)
                    return true;

                return false;
            }
        }

        [DefaultValue(OfflineMode.NotSet)]
        public OfflineMode LastKnownOfflineMode { get; set; }

        [XmlIgnore]
        public string LastSystemMessage { get; set; }

        [DefaultValue("")]
        public string LockUICode { get; set; }

        [XmlIgnore]
        public LogSubDataSource Log { get; private set; }

        public virtual bool MasterPasswordEnabled
        {
            get { return false; }
        }

        [XmlIgnore]
        public MRUSubDataSource MRU { get; private set; }

        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// Base of the default image file names: for a DataSourceType value T this gives
        /// "DataSourceT", and the image helpers append "Large.png" or "Small.png".
        /// </summary>
        public virtual string NameID
        {
            get
            {
                return "DataSource" + DataSourceType.ToString();
            }
        }

        /// <summary>
        /// Looked up from OfflineManager on every access rather than cached here, so it reflects
        /// the engine currently registered for this source.
        /// </summary>
        public BaseOfflineEngine OfflineEngine
        {
            get
            {
                return OfflineManager.GetOfflineEngine(this);
            }
        }

        /// <summary>
        /// The getter picks the highest enabled level in the order override, edit, offline, cache
        /// only, none. The setter writes the three flags so each level implies the ones below it.
        /// For example, setting Offline gives caching true, mode true, edit false, and reading back
        /// returns Offline. Values with no case in the switch leave the flags untouched.
        /// </summary>
        public OfflineMode OfflineMode
        {
            get
            {
                if (OfflineModeOverride != OfflineMode.NotSet)
                    return OfflineModeOverride;

                if (AllowOfflineEdit)
                    return OfflineMode.OfflineEdit;

                if (AllowOfflineMode)
                    return OfflineMode.Offline;

                if (AllowOfflineCaching)
                    return OfflineMode.OfflineCacheOnly;

                return OfflineMode.NoOffline;
            }
            set
            {
                switch (value)
                {
                    case OfflineMode.NoOffline:
                        AllowOfflineCaching = false;
                        AllowOfflineMode = false;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.OfflineCacheOnly:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = false;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.Offline:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = true;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.OfflineEdit:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = true;
                        AllowOfflineEdit = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Built once, then cached. With cleartext offline security it is the hash of
        /// DefaultSecurity alone; with user-password security it is the hash of the offline
        /// manager's password followed by DefaultSecurity. Any other setting leaves it null.
        /// Changing the option or password has no effect until ResetOfflinePassword clears the
        /// cache.
        /// </summary>
        public SecureString OfflinePassword
        {
            get
            {
                if (connectionPassword == null)
                {
                    switch (OptionService.Options.OfflineSecurity)
                    {
                        case OfflineSecurity.CleartextPassword:
                            connectionPassword =
                                StringUtils.ToSecureString(
                                    EncryptionManager.CreateHash(DefaultSecurity));
                            break;
                        case OfflineSecurity.UserPassword:
                            connectionPassword =
                                StringUtils.ToSecureString(
                                    EncryptionManager.CreateHash(StringUtils.FromSecureString(OfflineManager.Password) + DefaultSecurity));
                            break;
                    }
                }
                return connectionPassword;
            }
        }

        [XmlIgnore]
        public int OfflineVersion { get; set; }

        [DefaultValue("")]
        public string OnlineBackupDataSourceName { get; set; }

        public Guid PersonalDataSourceID { get; set; }

        [DefaultValue(PingOnlineMethod.None)]
        public PingOnlineMethod PingOnlineMethod { get; set; }

        [DefaultValue(PrivateVaultConnectionType.MasterKeyPassword)]
        public PrivateVaultConnectionType PrivateVaultConnectionType { get; set; }

        [DefaultValue("")]
        public string PrivateVaultFileName { get; set; }

        [XmlIgnore]
        public SecureString PrivateVaultMasterKey { get; set; }

        /// <summary>
        /// Decrypting wrapper over SafePrivateVaultMasterKeyPassword with the same empty-string
        /// shortcuts as the other secret properties; Assign copies it through this setter, so the
        /// target re-encrypts the value.
        /// </summary>
        [XmlIgnore]
        public virtual string PrivateVaultMasterKeyPassword
        {
            get
            {
                return String.IsNullOrEmpty(SafePrivateVaultMasterKeyPassword)
                    ? String.Empty
                    : EncryptionManager.DecryptBasic(SafePrivateVaultMasterKeyPassword, Key());
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    SafePrivateVaultMasterKeyPassword = String.Empty;
                    return;
                }

                SafePrivateVaultMasterKeyPassword = EncryptionManager.EncryptBasic(value, Key());
            }
        }

        [DefaultValue(true)]
        public bool PrivateVaultPromptForMasterKeyPassword { get; set; }

        [DefaultValue(false)]
        public virtual bool PromptForOfflineMode { get; set; }

        [DefaultValue(false)]
        public bool ProtectWithFingerprint { get; set; }

        [DefaultValue(RemoteCommandMode.Local)]
        public RemoteCommandMode RemoteCommandMode { get; set; }

        public RepositoryEntity Repository { get; set; }

        /// <summary>
        /// Stored null reads back as an empty string, so callers and Assign never see null here.
        /// </summary>
        [DefaultValue("")]
        public virtual string RepositoryID
        {
            get { return repositoryId ?? string.Empty; }
            set { repositoryId = value; }
        }

        /// <summary>
        /// The Safe properties hold the encrypted text and are what XML serialization writes; their
        /// plain-text counterparts are XmlIgnore.
        /// </summary>
        [DefaultValue("")]
        public string SafeBackupMasterkey { get; set; }

        [DefaultValue("")]
        public string SafeBeforeConnectVPNPassword { get; set; }

        [DefaultValue("")]
        public string SafeDuoIntegrationKey { get; set; }

        [DefaultValue("")]
        public string SafeDuoSecretKey { get; set; }

        [DefaultValue("")]
        public string SafePrivateVaultMasterKeyPassword { get; set; }

        [XmlIgnore]
        public SecuritySubDataSource Security { get; private set; }

        /// <summary>
        /// Old configurations may still hold EnabledDeprecated; reading maps it to
        /// IntelligentCaching, so CachingEnabled treats both the same. The stored value is left as
        /// it was until the property is assigned.
        /// </summary>
        [DefaultValue(SessionCachingType.IntelligentCaching)]
        public virtual SessionCachingType SessionCachingType
        {
            get { return sessionCachingType == SessionCachingType.EnabledDeprecated ? SessionCachingType.IntelligentCaching : sessionCachingType; }
            set { sessionCachingType = value; }
        }

        [XmlIgnore]
        public StateSubDataSource State { get; private set; }

        /// <summary>
        /// The capability flags from here down are virtual defaults; the values shown apply
        /// whenever a derived type does not override them.
        /// </summary>
        public virtual string SubTypeValue { get { return string.Empty; } }

        public virtual bool SupportBackup { get { return false; } }

        public virtual bool SupportDatabaseDiagnostic { get { return false; } }

        public virtual bool SupportDataSourceInfoHtml { get { return false; } }

        public virtual bool SupportDisablingDefaultTemplateEditing { get { return true; } }

        public virtual bool SupportDocumentationTabVisibility { get { return true; } }

        public virtual bool SupportDynamicRootCreation { get { return true; } }

        public virtual bool SupportEntryExpiringNotification { get { return false; } }

        public virtual bool SupportHandbookPageSummaries { get { return false; } }

        public virtual bool SupportIntelligentCaching { get { return false; } }

        public virtual bool SupportLastUsageLogs { get { return false; } }

        public virtual bool SupportLogOff { get { return false; } }

        public virtual bool SupportMasterKey { get { return false; } }

        public virtual bool SupportMultiVaultSearch { get { return false; } }

        public virtual bool SupportOfflineMode { get { return false; } }

        public virtual bool SupportOverrideConnectionCredentialsWithPAM { get { return false; } }

        public virtual bool SupportPackDataSource { get { return false; } }

        public virtual bool SupportPAM { get { return false; } }

        public virtual bool SupportPAMApproval { get { return false; } }

        public virtual bool SupportPingOnline { get { return false; } }

        public virtual bool SupportRecordingServer { get { return false; } }

        public virtual bool SupportRemoteCommandsThroughDataSource { get { return false; } }

        public virtual bool SupportRemoteTRPRecording { get { return false; } }

        public virtual bool SupportReports { get { return true; } }

        public virtual bool SupportRoamingSettings { get { return false; } }

        public virtual bool SupportsChildGroupRename { get { return false; } }

        public virtual bool SupportServerCacheReset { get { return false; } }

        public virtual bool SupportTimeBasedAccess { get { return false; } }

        public virtual bool SupportUserTimeBasedAccess { get { return false; } }

        public virtual bool SupportValidateToken { get { return false; } }

        public virtual bool SupportVirtualFolders { get { return true; } }

        #region CustomData

        [XmlIgnore]
        public TodoSubDataSource Todo { get; private set; }

        #endregion

        /// <summary>
        /// Serialized only when it holds more than an empty element (see
        /// ShouldSerializeTwoFactorInfo); GetResolvedTwoFactorInfo produces a variable-resolved
        /// copy for validation.
        /// </summary>
        public TwoFactorInfo TwoFactorInfo { get; set; }

        /// <summary>
        /// Protected setter: only a derived type assigns it. While it is null, DatabaseVersion
        /// falls back to the offline engine's value.
        /// </summary>
        [XmlIgnore]
        public DatabaseUpdater Upgrader { get; protected set; }

        [XmlIgnore]
        public virtual bool UserCancelled { get; set; }

        public DataSourceUserSettings UserSettings { get; set; }

        [DefaultValue("")]
        public string VersionStamp { get; set; }

        public VPNConnection VPN { get; set; }

        [DefaultValue("")]
        public string Yubikey { get; set; }

        #endregion

        #region Property Helpers
        protected string DefaultLargeImageFileName { get { return FileService.GetImageNameFromDefaultDirectory(NameID + "Large.png"); } }

        protected string DefaultSmallImageFileName { get { return FileService.GetImageNameFromDefaultDirectory(NameID + "Small.png"); } }

        /// <summary>
        /// Set by UnlockTwoFactor on successful validation and cleared by Logoff, so each login
        /// session needs its own validation.
        /// </summary>
        protected bool IsTwoFactorChecked { get; set; }

        /// <summary>
        /// Anything other than NotSet here wins over all three Allow flags in the OfflineMode
        /// getter.
        /// </summary>
        protected virtual OfflineMode OfflineModeOverride { get { return OfflineMode.NotSet; } }

        /// <summary>
        /// Machine name followed by the data source ID, so the offline password hash differs per
        /// machine and per data source.
        /// </summary>
        private string DefaultSecurity { get { return Environment.MachineName + ID.ToString(); } }
        #endregion

        #region Constructor Destructor
        /// <summary>
        /// Construction order matters: virtual defaults are set first, then sub data sources are
        /// created, and only after that are the settings objects and defaults assigned.
        /// </summary>
        protected BaseConnectionDataSource()
        {
            // DBID and SessionCachingType are virtual, so an override in a derived type runs here
            // before that type's own constructor body has executed.
            InitializeVirtuals();

            Name = string.Empty;

            OfflineVersion = -1;
            // Every new instance gets its own identity; Clone then overwrites it through Assign so
            // the copy shares the original's ID.
            ID = Guid.NewGuid();
            PersonalDataSourceID = Guid.Empty;
            LockUICode = string.Empty;
            VersionStamp = string.Empty;
            VPN = new VPNConnection();
            // Calls the virtual Create*SubDataSource factories, so a derived override also runs
            // before the derived constructor body.
            CreateSubConnection();
            UserSettings = new DataSourceUserSettings();
            Filters = new DataSourceFilters();
            OfflineMode = OfflineMode.All;
            AllowCustomImage = DefaultBoolean.NotSet;
            TwoFactorInfo = new TwoFactorInfo();
            TwoFactorInfo.AuthenticationType = TwoFactorAuthenticationType.None;
            PrivateVaultConnectionType = PrivateVaultConnectionType.MasterKeyPassword;
            PrivateVaultFileName = string.Empty;
            PrivateVaultPromptForMasterKeyPassword = true;
            BackupDirectory = string.Empty;
            BackupFileName = string.Empty;
            BackupConnectionType = BackupConnectionType.Manual;
            SafeBackupMasterkey = string.Empty;
            OnlineBackupDataSourceName = string.Empty;
            Duo = string.Empty;
            DuoApiHostname = string.Empty;
            RepositoryID = string.Empty;
            RemoteCommandMode = RemoteCommandMode.Local;
            LastKnownOfflineMode = OfflineMode.NotSet;
            BeforeConnectVPNFileName = string.Empty;
            BeforeConnectVPNDomain = string.Empty;
            // Goes through the property setter, which stores an empty Safe value directly instead
            // of encrypting an empty string.
            BeforeConnectVPNPassword = string.Empty;
            BeforeConnectVPNUsername = string.Empty;
        }

        private void InitializeVirtuals()
        {
            DBID = string.Empty;
            SessionCachingType = SessionCachingType.IntelligentCaching;
        }

        /// <summary>
        /// Each factory may return null, in which case that sub data source property stays null;
        /// callers such as RestUserCache check Security for null before use. Non-null results get
        /// Parent set to this so they can reach their owning data source.
        /// </summary>
        private void CreateSubConnection()
        {
            Attachment = CreateAttachmentSubDataSource();

            if (Attachment != null)
                Attachment.Parent = this;

            Dynamic = CreateDynamicSubDataSource();

            if (Dynamic != null)
                Dynamic.Parent = this;

            Information = CreateInformationSubDataSource();

            if (Information != null)
                Information.Parent = this;

            Log = CreateLogSubDataSource();

            if (Log != null)
                Log.Parent = this;

            Security = CreateSecuritySubDataSource();

            if (Security != null)
                Security.Parent = this;

            State = CreateStateSubDataSource();

            if (State != null)
                State.Parent = this;

            Todo = CreateTodoSubDataSource();

            if (Todo != null)
                Todo.Parent = this;

            Handbook = CreateHandbookSubDataSource();

            if (Handbook != null)
                Handbook.Parent = this;

            MRU = CreateMRUSubDataSource();

            if (MRU != null)
                MRU.Parent = this;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Replaces any license with the same ID, otherwise appends, then saves through
        /// SaveLicense. The settings object's Licenses array is updated before saving, so on
        /// failure the in-memory copy already holds the change. The base SaveLicense returns
        /// NotImplemented, so this returns Error unless a derived type implements saving.
        /// </summary>
        public virtual SaveDataRowResult AddOrUpdateLicense(DataSourceLicense license)
        {
            var dsInfo = this.GetDataSourceSettings();
            var licenses = dsInfo.Licenses.ToList();
            var isReplacement = licenses.Any(l => l.ID == license.ID);
            if (isReplacement)
                ArrayUtils.Remove(licenses, l => l.ID == license.ID);
            licenses.Add(license);
            dsInfo.Licenses = licenses.ToArray();
            if (this.SaveLicense(licenses.ToArray()).Result != SaveResult.OK)
                return SaveDataRowResult.Error;

            ConnectionService.RefreshDataSourceSettings();

            return isReplacement ? SaveDataRowResult.Replaced : SaveDataRowResult.Added;
        }

        public virtual void AfterSelect() { }

        /// <summary>
        /// Combines several masks with bitwise AND: the policy's allowed modes, All or NoOffline
        /// depending on SupportOfflineMode, All or NoOffline depending on the repository, this
        /// source's OfflineMode, and the requested mode. The result must equal the requested mode,
        /// so every requested bit has to survive all four restrictions; if, say, SupportOfflineMode
        /// is false, only bits inside NoOffline can pass.
        /// </summary>
        public bool AllowOffline(OfflineMode offlineMode = OfflineMode.OfflineCacheOnly)
        {
            return (PolicyManager.Policy.OfflineMode & (SupportOfflineMode ? OfflineMode.All : OfflineMode.NoOffline) & (Repository == null || Repository.IsAllowedOffline ? OfflineMode.All : OfflineMode.NoOffline) & OfflineMode & offlineMode) == offlineMode;
        }

        /// <summary>
        /// Copies settings from this instance onto the argument, not the other way round.
        /// Reference-type settings (VPN, Filters, TwoFactorInfo, UserSettings) are cloned so the
        /// two instances do not share them. Members not listed here, such as DBID and the sub data
        /// sources, keep the target's own values.
        /// </summary>
        public virtual void Assign(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return;

            // The ID is copied too, so the target represents the same data source rather than a
            // new one.
            dataSource.ID = ID;
            dataSource.IsDefault = IsDefault;
            dataSource.AlwaysAskForPassword = AlwaysAskForPassword;
            dataSource.LockUICode = LockUICode;
            dataSource.VersionStamp = VersionStamp;
            dataSource.IsReadOnly = IsReadOnly;
            dataSource.Name = Name;
            dataSource.AllowOfflineCaching = AllowOfflineCaching;
            dataSource.AllowCustomImage = AllowCustomImage;
            dataSource.AllowOfflineEdit = AllowOfflineEdit;
            dataSource.AllowOfflineMode = AllowOfflineMode;
            dataSource.AutoGoOffline = AutoGoOffline;
            dataSource.PingOnlineMethod = PingOnlineMethod;
            dataSource.PromptForOfflineMode = PromptForOfflineMode;
            dataSource.AutoRefreshInterval = AutoRefreshInterval;
            dataSource.HasPromptedForMasterKey = HasPromptedForMasterKey;
            dataSource.PrivateVaultConnectionType = PrivateVaultConnectionType;
            dataSource.PrivateVaultFileName = PrivateVaultFileName;
            // Secrets are copied through their plain-text properties: this side decrypts and the
            // target's setter encrypts again with the same key.
            dataSource.PrivateVaultMasterKeyPassword = PrivateVaultMasterKeyPassword;
            dataSource.PrivateVaultPromptForMasterKeyPassword = PrivateVaultPromptForMasterKeyPassword;
            dataSource.BackupConfirmed = BackupConfirmed;
            dataSource.OnlineBackupDataSourceName = OnlineBackupDataSourceName;
            dataSource.BackupFileName = BackupFileName;
            dataSource.BackupDirectory = BackupDirectory;
            dataSource.BackupMasterkey = BackupMasterkey;
            dataSource.BackupConnectionType = BackupConnectionType;
            dataSource.SessionCachingType = SessionCachingType;
            dataSource.DisableRevealPassword = DisableRevealPassword;
            dataSource.DisableLock = DisableLock;
            dataSource.VPN = VPN.Clone();
            dataSource.Filters = Filters.Clone();
            dataSource.TwoFactorInfo = TwoFactorInfo.Clone();
            dataSource.DuoIntegrationKey = DuoIntegrationKey;
            dataSource.DuoSecretKey = DuoSecretKey;
            dataSource.DuoApiHostname = DuoApiHostname;
            dataSource.DuoUsername = DuoUsername;
            dataSource.AuthAnvilHost = AuthAnvilHost;
            dataSource.AuthAnvilSiteId = AuthAnvilSiteId;
            dataSource.RepositoryID = RepositoryID;
            dataSource.RemoteCommandMode = RemoteCommandMode;
            dataSource.ProtectWithFingerprint = ProtectWithFingerprint;
            dataSource.PersonalDataSourceID = PersonalDataSourceID;
            dataSource.IsOfflineCacheDirty = IsOfflineCacheDirty;
            dataSource.BeforeConnectVPNFileName = BeforeConnectVPNFileName;
            dataSource.BeforeConnectVPNUsername = BeforeConnectVPNUsername;
            dataSource.BeforeConnectVPNDomain = BeforeConnectVPNDomain;
            dataSource.BeforeConnectVPNPassword = BeforeConnectVPNPassword;
            dataSource.BeforeConnectVPNOverrideCredentials = BeforeConnectVPNOverrideCredentials;
            dataSource.BeforeConnectDataSourceVPNType = BeforeConnectDataSourceVPNType;
            dataSource.UserSettings = UserSettings.Clone();
        }

        public virtual bool Authenticate()
        {
            return true;
        }

        public virtual void BackupNow() { }

        public virtual Connection[] BeforeImportFromFile(Connection[] connections)
        {
            return connections;
        }

        public virtual void BeforeUnselect() { }

        /// <summary>
        /// Batches nest: each BeginBatch increments the depth and forwards to BackupService, and
        /// IsInBatch stays true until the matching number of EndBatch calls.
        /// </summary>
        public virtual void BeginBatch()
        {
            isInBatchCount++;
            BackupService.BeginBatch();
        }

        public virtual bool CanMigrateDataSource()
        {
            return true;
        }

        public virtual void ClearCredentials()
        {
            DuoUsername = string.Empty;
        }

        public virtual void ClearSecurityProvider() { }

        /// <summary>
        /// Builds a new instance of the runtime type and copies settings into it with Assign.
        /// Returns null when Create cannot produce an instance, for example when the type has no
        /// public parameterless constructor.
        /// </summary>
        public BaseConnectionDataSource Clone()
        {
            var dataSource = Create();

            if (dataSource == null)
                return null;

            Assign(dataSource);
            return dataSource;
        }

        public virtual object ConvertVersionFromBytes(byte[] bytes)
        {
            return bytes;
        }

        /// <summary>
        /// Anything that is not a byte array, including null, becomes MinVersion, so the result is
        /// never null.
        /// </summary>
        public virtual byte[] ConvertVersionToBytes(object value)
        {
            return value as byte[] ?? MinVersion;
        }

        /// <summary>
        /// Builds a plain-text diagnostic report. Most figures come from global services
        /// (ConnectionService, DataSourceService, OfflineManager), so the report describes the
        /// currently active data source rather than necessarily this instance. Computing the data
        /// source size exports every connection to a temporary file, which can be slow on large
        /// data sources.
        /// </summary>
        public virtual string CreateDataSourceAnalysis()
        {
            var analysis = new StringBuilder();

            analysis.AppendLine("Data source ID:              " + ConnectionService.DataSource.ID);
            analysis.AppendLine("Repository ID:               " + RepositoryManager.RepositoryID);
            analysis.AppendLine("Data source type:            " + ConnectionService.DataSource.TypeName);
            analysis.AppendLine("Data source size:            " + FormatManager.FormatByteToString(GetDataSourceSize(), false));
            analysis.AppendLine("Data source settings size:   " + FormatManager.FormatByteToString(GetDataSourceSettingSize(), false));
            analysis.AppendLine("User specific settings size: " + FormatManager.FormatByteToString(GetUserSpecificSettingSize(), false));
            analysis.AppendLine("Connection protocol:         " + (DataSourceService.DataSource.Security.IsConnectionSecured ? string.Format("{0} - {1}", DataSourceService.DataSource.Security.ConnectionProtocol, UIResources.lblSecured) : DataSourceService.DataSource.Security.ConnectionProtocol));
            // Starts with the boolean for full offline mode; when either offline or cache-only is
            // allowed, the current offline mode and engine type are appended in parentheses.
            string offlineMode = OfflineManager.AllowOffline(OfflineMode.Offline).ToString();
            if (OfflineManager.AllowOffline(OfflineMode.Offline))
                offlineMode += " (" + OfflineManager.OfflineMode.ToString() + " - " + OfflineManager.OfflineEngineType.ToString() + ")";
            else if (OfflineManager.AllowOffline(OfflineMode.OfflineCacheOnly))
                offlineMode += " (" + OfflineManager.OfflineMode.ToString() + " - " + OfflineManager.OfflineEngineType.ToString() + ")";
            analysis.AppendLine("Offline:                     " + offlineMode);
            analysis.AppendLine("Allow connection states:     " + DataSourceService.DataSourceSettings.AllowConnectionStates.ToString());
            analysis.AppendLine(string.Empty);

            analysis.AppendLine(string.Format("Repositories:     {0,5}", DataSourceService.DataSource.Security.GetRepositoryCount()));
            analysis.AppendLine(string.Format("Entries/Items:    {0,5}/{1}", ConnectionService.Connections.Length, ConnectionService.ItemCount));
            analysis.AppendLine(string.Format("  Sessions:       {0,5}", ConnectionService.SessionCount));
            analysis.AppendLine(string.Format("  Data entries:   {0,5}", ConnectionService.DataEntryCount));
            analysis.AppendLine(string.Format("  Credentials:    {0,5}", ConnectionService.CredentialCount));
            analysis.AppendLine(string.Format("  Sub connections:{0,5}", ConnectionService.SubConnectionCount));
            analysis.AppendLine(string.Format("  Documents:      {0,5}", ConnectionService.DocumentCount));
            analysis.AppendLine(string.Format("  Contacts:       {0,5}", ConnectionService.ContactCount));
            // Subtotal of the six item kinds. For example, 10 sessions, 5 data entries, 3
            // credentials, 2 sub connections, 1 document and 0 contacts give 21.
            var totalItem = ConnectionService.SessionCount + ConnectionService.DataEntryCount + ConnectionService.CredentialCount + ConnectionService.SubConnectionCount + ConnectionService.DocumentCount + ConnectionService.ContactCount;
            analysis.AppendLine(string.Format("  -->Sub total:   {0,5}", totalItem));
            analysis.AppendLine(string.Empty);
            analysis.AppendLine(string.Format("  Session tools:  {0,5}", ConnectionService.SessionScriptToolCount));
            analysis.AppendLine(string.Format("  Folders:        {0,5}", ConnectionService.GroupCount));
            // Adds tools and folders but subtracts sub connections from the subtotal. With the
            // numbers above, 4 tools and 6 folders give 21 + 4 + 6 - 2 = 29.
            var totalItemAll = totalItem + ConnectionService.SessionScriptToolCount + ConnectionService.GroupCount - ConnectionService.SubConnectionCount;
            analysis.AppendLine(string.Format("  --> Total:      {0,5}", totalItemAll));
            analysis.AppendLine(string.Empty);
            analysis.AppendLine(string.Format("Virtual folders:        {0,5}", GroupConnectionTypeManager.VirtualGroupCount));
            analysis.AppendLine(string.Format("Custom images:          {0,5}", GetCustomImageCount()));
            analysis.AppendLine(string.Format("RTF notes:              {0,5}", GetRTFNoteCount()));
            analysis.AppendLine(string.Empty);
            // Printed in hexadecimal; with caching disabled this is MinVersion.
            analysis.AppendLine(string.Format("Connection client version:  0x{0}", DataSourceService.DataSource.ConnectionCacheVersion.ToHex(false)));
            if (DataSourceService.DataSource.IsAdvancedDataSource)
            {
                // Server versions are printed only when exactly two arrays come back: the first is
                // shown as the server version, the second as the history version.
                var serverVersion = DataSourceService.DataSource.GetServerVersions();
                if (!ArrayUtils.IsNullOrEmpty(serverVersion) && serverVersion.Length == 2)
                {
                    analysis.AppendLine(string.Format("Connection server version:  0x{0}", serverVersion[0].ToHex(false)));
                    analysis.AppendLine(string.Format("Connection history version: 0x{0}", serverVersion[1].ToHex(false)));
                }
            }

            return analysis.ToString();
        }

        public virtual bool DeleteDataSourceSettingHistory(int historyId)
        {
            return false;
        }

        /// <summary>
        /// Removes the license matching by ID, saves, and only after a successful save strips it
        /// from users and refreshes settings. When no license matches, Remove receives null,
        /// removes nothing, and the save still runs with the unchanged list.
        /// </summary>
        public virtual bool DeleteLicense(DataSourceLicense license)
        {
            var dsInfo = this.GetDataSourceSettings();
            var licenses = dsInfo.Licenses.ToList();
            licenses.Remove(licenses.FirstOrDefault(l => l.ID == license.ID));
            dsInfo.Licenses = licenses.ToArray();
            if (this.SaveLicense(licenses.ToArray()).Result != SaveResult.OK)
                return false;

            this.Security.DeleteLicenseFromUsers(license);
            ConnectionService.RefreshDataSourceSettings();

            return true;
        }

        /// <summary>
        /// Templates are matched by Name, not ID; only the first match is removed. The settings are
        /// saved and refreshed even when nothing matched.
        /// </summary>
        public virtual void DeletePasswordTemplate(PasswordConfiguration template)
        {
            var dataSourceSettings = this.GetEditDataSourceSettings();
            var foundIndex = dataSourceSettings.PasswordConfigurationTemplates.FindIndex(t => t.Name == template.Name);
            if (foundIndex >= 0)
                dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(foundIndex);

            SaveDataSourceSettings(dataSourceSettings);

            ConnectionService.RefreshDataSourceSettings();
        }

        public virtual void DisableDataSourcePassword() { }

        /// <summary>
        /// Drops references to the settings objects only; sub data sources and cached secrets are
        /// left as they are.
        /// </summary>
        public virtual void Dispose()
        {
            UserSettings = null;
            Filters = null;
            TwoFactorInfo = null;
            VPN = null;
        }

        /// <summary>
        /// The clamp keeps an extra EndBatch from driving the depth negative, but
        /// BackupService.EndBatch is still called for that extra call.
        /// </summary>
        public virtual void EndBatch()
        {
            isInBatchCount--;

            if (isInBatchCount < 0)
                isInBatchCount = 0;

            BackupService.EndBatch();
        }

        public virtual void ExecuteBatchRemoteCommands(RemoteCommandBatchContext batch)
        {
            if (batch == null)
                return;

            batch.ExecuteAll();
        }

        /// <summary>
        /// Dispatches by command name with caching enabled; the base type adds no logic of its own.
        /// </summary>
        public virtual TResult ExecuteRemoteCommand<TResult, TParameter>(string commandName, ConnectionContext context, TParameter parameter)
        {
            return RemoteCommandDispatcher.ExecuteCommand<TResult, TParameter>(commandName, context, parameter, useCache: true);
        }

        public virtual BackupJobEntity GetBackupJob()
        {
            return null;
        }

        public virtual TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            return null;
        }

        public virtual string GetClearTextPassword(Connection connection)
        {
            return string.Empty;
        }

        /// <summary>
        /// Flattens the exception (see GetExceptionMessage) and, unless asked not to, wraps it in
        /// the generic "data source unavailable" resource message.
        /// </summary>
        public virtual string GetConnectionErrorMessage(Exception exception, bool includeGenericMessage = true)
        {
            var innerErrorMessage = GetExceptionMessage(exception);

            return includeGenericMessage ? string.Format(MsgResources.TheCurrentDatasourceIsUnavailableX, innerErrorMessage) : innerErrorMessage;
        }

        public virtual Connection[] GetConnectionsWithMultiVaultFilter(Guid[] vaultIDs, MultiVaultSearchItemParameters parameters)
        {
            return new Connection[0];
        }

        public virtual Connection[] GetConnectionsWithMultiVaultFilter(Repository[] repositories, MultiVaultSearchItemParameters parameters)
        {
            return new Connection[0];
        }

        public virtual ConnectionType[] GetConnectionTypes(Guid[] vaultIDs)
        {
            return new ConnectionType[0];
        }

        public virtual ConnectionType[] GetConnectionTypes(Repository[] repositories)
        {
            return new ConnectionType[0];
        }

        public virtual BackupLogEntity[] GetDatabaseBackupLogs(BackupJobEntity backupJobEntity)
        {
            return null;
        }

        public virtual string GetDataSourceFileName()
        {
            return null;
        }
        
        public virtual DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            return null;
        }

        public virtual string GetDataSourceSettingHistoryData(int historyID)
        {
            return null;
        }

        /// <summary>
        /// Default settings with no security provider, created fresh on each call, so changes to
        /// the returned object are not kept by the base type.
        /// </summary>
        public virtual DataSourceSettings GetDataSourceSettings()
        {
            return new DataSourceSettings() { SecurityProviderName = NoSecurityProvider.ProviderName };
        }

        public virtual DataTable GetDiagnosticDataRAW()
        {
            return null;
        }

        /// <summary>
        /// In the base type, edit settings are the same as the regular settings;
        /// SavePasswordTemplate, DeletePasswordTemplate and SavePermissions modify this object and
        /// then pass it to SaveDataSourceSettings.
        /// </summary>
        public virtual DataSourceSettings GetEditDataSourceSettings()
        {
            return GetDataSourceSettings();
        }

        public virtual string GetErrorMessageInformation()
        {
            return string.Empty;
        }

        public virtual DataSourceEventInfo GetEventInfo(int numberOfConnections)
        {
            return new DataSourceEventInfo(DataSourceType.ToString(),
                                           numberOfConnections);
        }

        public virtual DataSourceEventInfo GetEventInfo(int numberOfConnections, int numberOfRepositories)
        {
            return new DataSourceEventInfo(DataSourceType.ToString(),
                                           numberOfConnections);
        }

        public virtual EditionMigrationFileInformation GetMigrationInformation()
        {
            return null;
        }

        public virtual List<string> GetOfflineValues()
        {
            return null;
        }

        /// <summary>
        /// Returns a clone of the edit settings, so permission changes stay off the stored settings
        /// until SavePermissions writes them back.
        /// </summary>
        public virtual IPermissionsProvider GetPermissionsProvider()
        {
            return GetEditDataSourceSettings().Clone();
        }

        /// <summary>
        /// Serializes TwoFactorInfo to XML text, replaces variables in that text against an empty
        /// Connection, and deserializes the result. The outcome is a separate object with variables
        /// resolved; this instance's TwoFactorInfo is unchanged.
        /// </summary>
        public virtual TwoFactorInfo GetResolvedTwoFactorInfo()
        {
            if (this.TwoFactorInfo == null)
                return null;
            
            return SerializationManager.LoadObjectFromString<TwoFactorInfo>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(this.TwoFactorInfo), false, true, new Connection(), 0, true, false), false);
        }

        /// <summary>
        /// The null-conditional yields null, not an empty array, when the service has no connection
        /// list.
        /// </summary>
        public virtual Connection[] GetSecureConnectionGroups()
        {
            var connections = ConnectionService.Connections;

            return connections?.Where(c => c.IsSecureGroup).ToArray();
        }

        public virtual byte[][] GetServerVersions()
        {
            return null;
        }

        public virtual string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            return null;
        }

        public virtual bool HandleLoadError(Exception ex)
        {
            return ErrorService.HandleError(ex);
        }

        /// <summary>
        /// Compares a 32-bit hash of the current user's local connection overrides with the hash
        /// reported by the server, ignoring case. Returns false when security is unsupported or
        /// there is no user.
        /// </summary>
        public bool HasConnectionOverridesChanged()
        {
            if (!Security.IsSupported)
                return false;

            var serverHash = Security.GetConnectionOverridesHash();
            // An empty server hash is replaced by the hash of an empty string, so a user who also
            // has no overrides (null is treated as empty) compares equal and is not reported as
            // changed.
            if (string.IsNullOrEmpty(serverHash))
            {
                LogManager.LogDebug("Connection override is null or empty", DebugLevel.Debug, false);
                serverHash = StringUtils.GetHashCode32(string.Empty).ToString();
            }

            var user = Security.GetUser();
            if (user == null)
                return false;

            return string.Compare(StringUtils.GetHashCode32(user.UserAccount.ConnectionOverrides ?? string.Empty).ToString(), serverHash, StringComparison.InvariantCultureIgnoreCase) != 0;
        }

        public virtual bool HasSecurityChanged()
        {
            return true;
        }
        
        /// <summary>
        /// Check if any data source settings wich can lead to a session change are changed.
        /// </summary>
        /// <returns></returns>
        public virtual bool HasSessionChanged()
        {
            return false;
        }

        public virtual bool IndexRebuild(int index)
        {
            return true;
        }

        public virtual bool Initialize()
        {
            return true;
        }

        public virtual IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            return null;
        }

        /// <summary>
        /// Does nothing unless an offline engine exists for this source. Inside the
        /// AllowOfflineCheckDisabler scope, which is disposed even if a step throws, it loads
        /// settings from offline storage, then security for the active data source, then the
        /// connection cache ID and version.
        /// </summary>
        public virtual void LoadEngineData()
        {
            if (!OfflineManager.HasEngine(this))
                return;

            using (new AllowOfflineCheckDisabler())
            {
                ConnectionService.LoadDataSourceSettingsFromOffline(this);
                OfflineManager.LoadSecurity(DataSourceService.DataSource);
                LoadConnectionCache();
            }
        }

        /// <summary>
        /// By default the logging runs inside a GoOfflineDisabler scope; passing false logs without
        /// that scope.
        /// </summary>
        public virtual bool LogError(Exception e, bool goOfflineDisabler = true)
        {
            if (!goOfflineDisabler)
                return LogManager.LogError(e);

            using (new GoOfflineDisabler())
            {
                return LogManager.LogError(e);
            }
        }

        /// <summary>
        /// When implemented by derived local data source, this method allow deriving domain
        /// to create specific login logic.
        /// </summary>
        public virtual void Login()
        {
            // Marks the source logged in, which alone makes IsReady true.
            IsLogged = true;
        }

        /// <summary>
        /// When implemented by derived online data source, this method allow deriving domain
        /// to create specific logout logic.
        /// </summary>
        public virtual void Logoff(bool resetCredentials = true)
        {
            // Clears the cache ID, version and protected groups first, then runs the BeforeLogoff
            // hook, then forgets the two-factor check, and finally lets the authentication manager
            // log this source off.
            ResetConnectionCache();
            BeforeLogoff();
            IsTwoFactorChecked = false;

            DataSourceAuthenticationManager.Logoff(this);
        }

        public virtual void Migrate() { }

        public virtual bool MigrateStandardEdition()
        {
            return false;
        }

        /// <summary>
        /// Request the data source to refresh its dirty properties if the updated data source is different.
        /// </summary>
        /// <param name="original">The original or unmodifed data source.</param>
        public virtual void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            // A source that is already dirty stays dirty; the comparison below runs only once per
            // dirty cycle.
            if (IsOfflineCacheDirty)
                return;

            // Marked dirty first; each check below returns early on a difference, leaving the flag
            // set.
            IsOfflineCacheDirty = true;

            if (original.AlwaysAskForPassword != AlwaysAskForPassword)
                return;

            if (original.AlwaysAskForPassword != AlwaysAskForPassword)
                return;

            if (original.OfflineMode != OfflineMode)
                return;

            if (original.SessionCachingType != SessionCachingType)
                return;

            // OriginalCompare returns true when the two values differ, treating null and empty as
            // equal.
            if (OriginalCompare(original.RepositoryID, RepositoryID))
                return;

            // Reached only when password prompting, offline mode, session caching type and
            // repository ID all match the original, so the flag is cleared again.
            IsOfflineCacheDirty = false;
        }

        public virtual bool PingOnline()
        {
            return true;
        }

        public virtual string[] PrepareIndexRebuild()
        {
            return null;
        }

        /// <summary>
        /// Two-factor validation runs with ignoreTwoFactorChecked set, so a failed validation
        /// returns false even when an earlier one succeeded.
        /// </summary>
        public virtual bool PromptForTwoFactorBeforeGoingOffline()
        {
            if (UnlockTwoFactor(true))
                return true;

            return false;
        }

        public virtual void RemoveDuplicateFolders() { }

        /// <summary>
        /// The base type ignores the settings argument and saves the connections one by one.
        /// </summary>
        public virtual bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
        {
            return SaveConnections(connections);
        }

        /// <summary>
        /// The empty assignment makes the ConnectionCacheID setter generate a new GUID, and the
        /// version drops to MinVersion, so the next cache use starts from scratch.
        /// </summary>
        public virtual void ResetConnectionCache()
        {
            ConnectionCacheID = string.Empty;
            ConnectionCacheVersion = MinVersion;
            protectedGroups = null;
        }

        public virtual void ResetCredentialCache() { }

        /// <summary>
        /// Forces OfflinePassword to rebuild its hash on the next read, for example after the
        /// offline security option or password changes.
        /// </summary>
        public void ResetOfflinePassword()
        {
            connectionPassword = null;
        }

        public virtual void ResetServerInfoCache() { }

        public virtual void RestUserCache()
        {
            if (Security != null)
                Security.ResetUserCache();
        }

        public virtual string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return value;
        }

        public virtual void ResolveSensitives(Connection connection)
        {
        }

        public virtual void ResolvePasswords(Connection connection)
        {
        }

        public virtual void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
        }

        public virtual System.Nullable<bool> RestoreConnections(Connection[] connections)
        {
            return false;
        }

        public virtual BaseResultEntity SaveBackupJob(BackupJobEntity backupJobEntity)
        {
            return new SaveInfoEntity(SaveResult.NotImplemented);
        }

        public virtual bool? SaveConnectionCustomOffline(Connection connection)
        {
            return true;
        }

        public virtual void SaveConnectionOverrides(string content) { }

        /// <summary>
        /// Returns false for a null array. Each connection is saved in order, and the loop stops at
        /// the first SaveConnection result of null; true and false both count as handled.
        /// Connections saved before the stop stay saved.
        /// </summary>
        public virtual bool SaveConnections(Connection[] connections)
        {
            if (connections == null)
                return false;

            foreach (var connection in connections)
            {
                if (!SaveConnection(connection).HasValue)
                    return false;
            }

            return true;
        }

        public virtual void SaveDataSourceSettings(DataSourceSettings dataSourceSettings) { }

        /// <summary>
        /// Replaces the template with the same Name, or adds a new one at the end of the list, then
        /// saves, refreshes the settings and returns the template's ID.
        /// </summary>
        public virtual string SavePasswordTemplate(PasswordConfiguration passwordConfiguration, bool add)
        {
            var dataSourceSettings = this.GetEditDataSourceSettings();
            var foundIndex = dataSourceSettings.PasswordConfigurationTemplates.FindIndex(t => t.Name == passwordConfiguration.Name);
            if(foundIndex >= 0)
                dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(foundIndex);

            dataSourceSettings.PasswordConfigurationTemplates.Add(passwordConfiguration);

            SaveDataSourceSettings(dataSourceSettings);

            ConnectionService.RefreshDataSourceSettings();

            return passwordConfiguration.ID;
        }

        /// <summary>
        /// Only the permissions are taken from the provider; all other edit settings are saved as
        /// currently loaded.
        /// </summary>
        public virtual void SavePermissions(IPermissionsProvider permissionsProvider)
        {
            var dsInfo = this.GetEditDataSourceSettings();
            dsInfo.Permissions = permissionsProvider.Permissions;
            this.SaveDataSourceSettings(dsInfo);

            ConnectionService.RefreshDataSourceSettings();
        }

        public virtual void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data) { }

        public virtual void SaveUserSettings() { }

        public virtual void SetDefaultSettings() { }

        public virtual void SetOfflineValues(List<string> values) { }

        /// <summary>
        /// XmlSerializer calls the ShouldSerializeX methods by naming convention to decide whether
        /// to write property X; this one omits OfflineMode when it equals All.
        /// </summary>
        public virtual bool ShouldSerializeOfflineMode()
        {
            return OfflineMode != OfflineMode.All;
        }

        /// <summary>
        /// The three Allow flags are never written directly; they travel inside OfflineMode, whose
        /// setter restores them when the XML is read back.
        /// </summary>
        public bool ShouldSerializeAllowOfflineCaching()
        {
            return false;
        }

        public bool ShouldSerializeAllowOfflineEdit()
        {
            return false;
        }

        public bool ShouldSerializeAllowOfflineMode()
        {
            return false;
        }

        /// <summary>
        /// Filters are written only when they hold departments or filters, so empty filter objects
        /// do not add to the XML.
        /// </summary>
        public bool ShouldSerializeFilters()
        {
            return Filters != null && (Filters.HasDepartments || Filters.HasFilters);
        }

        /// <summary>
        /// Only advanced data sources write a personal data source ID, and only a non-empty one.
        /// </summary>
        public bool ShouldSerializePersonalDataSourceID()
        {
            return IsAdvancedDataSource && PersonalDataSourceID != Guid.Empty;
        }

        public virtual bool ShouldSerializeTwoFactorInfo()
        {
            if (TwoFactorInfo == null)
                return false;

            // Serializes the object and omits it when the result is the empty element, meaning no
            // property differs from its serialization default.
            return !SerializationUtils.SaveObjectToString(TwoFactorInfo).Contains("<TwoFactorInfo />");
        }

        public bool ShouldSerializeUserSettings()
        {
            return UserSettings != null && !UserSettings.IsEmpty;
        }

        /// <summary>
        /// VPN settings are written only while the VPN mode is Enabled; other modes are not kept in
        /// the XML.
        /// </summary>
        public bool ShouldSerializeVPN()
        {
            return VPN.Mode == VPNMode.Enabled;
        }

        public virtual void Tick() { }

        /// <summary>
        /// Null names become empty, and an offline source gets the localized offline label in
        /// parentheses, for example "Main (Offline)".
        /// </summary>
        public override string ToString()
        {
            return IsOffline ? StringUtils.NullToEmpty(Name) + " (" + UIResources.lblOffline + ")" : StringUtils.NullToEmpty(Name);
        }

        /// <summary>
        /// Validates the resolved two-factor info. Success sets IsTwoFactorChecked and returns
        /// true. On failure with ignoreTwoFactorChecked set it returns false; without it, it
        /// returns the current flag, so a success earlier in the session still unlocks.
        /// </summary>
        public virtual bool UnlockTwoFactor(bool ignoreTwoFactorChecked = false)
        {
            var twoFactorInfo = this.GetResolvedTwoFactorInfo();
            if (TwoFactorService.ValidateDataSourceMode(twoFactorInfo, this))
                IsTwoFactorChecked = true;
            else if (ignoreTwoFactorChecked)
                return false;

            return IsTwoFactorChecked;
        }

        public virtual bool ValidateToken()
        {
            return true;
        }

        /// <summary>
        /// Byte-by-byte comparison against ConnectionCacheVersion, which is MinVersion while
        /// caching is off.
        /// </summary>
        public virtual bool VersionEqual(byte[] version)
        {
            return ConnectionCacheVersion.SequenceEqual(version);
        }

        /// <summary>
        /// Remembers the protected groups from the first array whose IDs are missing from the
        /// second array. For example, with groups G1 and G2 (both protected) and entry E in the
        /// first array and only G1 in the second, protectedGroups becomes [G2]. With an empty or
        /// null second array, every protected group in the first array is kept.
        /// </summary>
        public void ExtractProtectedGroups(Connection[] connectionsWithProtectedGroups, Connection[] connections)
        {
            protectedGroups = null;

            if (connectionsWithProtectedGroups == null)
                connectionsWithProtectedGroups = new Connection[0];

            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                protectedGroups =
                    connectionsWithProtectedGroups.Where(c => c.ConnectionType == ConnectionType.ProtectedGroup).
                        ToArray();
                return;
            }

            // A left outer join by ID (GroupJoin plus DefaultIfEmpty) keeps only the rows with no
            // match (r is null) that are protected groups, which makes this an anti-join. A
            // first-array item whose ID appears more than once in the second array still yields no
            // row here, because it has matches.
            protectedGroups = connectionsWithProtectedGroups.GroupJoin(connections, c => c.ID, r => r.ID, (c, ps) => new { c, ps }).SelectMany(a => a.ps.DefaultIfEmpty(), (a, r) => new { a, r }).Where(a => a.r == null && a.a.c.ConnectionType == ConnectionType.ProtectedGroup).Select(a => a.a.c).ToArray();
        }

        /// <summary>
        /// Adds each remembered protected group whose ID is not already present. Null or empty
        /// input is returned as is, so groups are not injected into an empty result. Each check
        /// scans the whole list, which is fine for small group counts.
        /// </summary>
        public Connection[] InjectProtectedGroups(Connection[] connections)
        {
            if (ArrayUtils.IsNullOrEmpty(connections))
                return connections;

            if (ArrayUtils.IsNullOrEmpty(protectedGroups))
                return connections;

            var list = connections.ToList();

            foreach (var group in protectedGroups)
            {
                if (!list.Any(t => t.ID == group.ID))
                    list.Add(group);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Migration is allowed only when the source exists, lies under the legacy local
        /// application data folder (subdirectory name with "Free" removed), and the destination
        /// does not exist yet, so an existing file is not overwritten.
        /// </summary>
        protected static bool CanMigrateStandardFile(string source, string destination)
        {
            if (!File.Exists(source))
                return false;

            var legacyLocalAppPath = VariableManager.ExpandEnvironmentVariables(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationService.Descriptor.LocalApplicationSubDirectory.Replace("Free", string.Empty)));
            if (!source.StartsWith(legacyLocalAppPath))
                return false;

            if (File.Exists(destination))
                return false;

            return true;
        }

        protected static void DoAdd(List<Connection> list, Connection connection)
        {
            if (list == null)
                return;

            if (connection == null)
                return;

            list.Add(connection);
        }

        /// <summary>
        /// Removes every entry with the same ID, not just the same object, and reports whether at
        /// least one was removed; null list or connection gives false.
        /// </summary>
        protected static bool DoRemove(List<Connection> list, Connection connection)
        {
            if (list == null)
                return false;

            if (connection == null)
                return false;

            return list.RemoveAll(i => i.ID == connection.ID) > 0;
        }

        /// <summary>
        /// Returns true when the values differ, treating null as empty: null versus "" gives false,
        /// while "a" versus "b" gives true.
        /// </summary>
        protected static bool OriginalCompare(string original, string saved)
        {
            return (original ?? string.Empty) != (saved ?? string.Empty);
        }

        /// <summary>
        /// Converts both secure strings to plain text and compares them with the string overload's
        /// null-as-empty rule.
        /// </summary>
        protected static bool OriginalCompare(SecureString original, SecureString saved)
        {
            return OriginalCompare(StringUtils.FromSecureString(original),
                                   StringUtils.FromSecureString(saved)
                );
        }

        protected virtual void BeforeLogoff()
        {
        }

        /// <summary>
        /// Uses the runtime type, so Clone yields the derived class. The as-cast returns null
        /// instead of throwing if the created object is not a BaseConnectionDataSource.
        /// </summary>
        protected BaseConnectionDataSource Create()
        {
            BaseConnectionDataSource dataSource = Activator.CreateInstance(GetType()) as BaseConnectionDataSource;
            return dataSource;
        }

        /// <summary>
        /// These factories are called from the constructor through CreateSubConnection; an override
        /// may return null to leave that sub data source absent.
        /// </summary>
        protected virtual AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new AttachmentSubDataSource();
        }

        protected virtual DynamicSubDataSource CreateDynamicSubDataSource()
        {
            return new DynamicSubDataSource();
        }

        protected virtual HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HandbookSubDataSource();
        }

        protected virtual InformationSubDataSource CreateInformationSubDataSource()
        {
            return new InformationSubDataSource();
        }

        protected virtual LogSubDataSource CreateLogSubDataSource()
        {
            return new LogSubDataSource();
        }

        protected virtual MRUSubDataSource CreateMRUSubDataSource()
        {
            return new MRUSubDataSource();
        }

        protected virtual SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new SecuritySubDataSource();
        }

        protected virtual StateSubDataSource CreateStateSubDataSource()
        {
            return new StateSubDataSource();
        }

        protected virtual TodoSubDataSource CreateTodoSubDataSource()
        {
            return new TodoSubDataSource();
        }

        /// <summary>
        /// Captures the new repository ID and the active data source's ID before queuing the work,
        /// so the delayed callback does not depend on this instance or on repo still being valid.
        /// The callback finds the data source in the options by ID, stores the repository, saves
        /// the options, switches the repository and then refreshes the UI.
        /// </summary>
        protected void DoChangeRepository(RepositoryEntity repo)
        {
            var newRepoID = repo.ID;
            var myDSID = DataSourceService.DataSource.ID;

            // The work is queued through ThreadManager with the argument 100 rather than run
            // inline; it quietly does nothing if the data source is no longer in the options list.
            ThreadManager.Push(() =>
            {
                var myself = OptionService.Options.DataSourceList.FirstOrDefault(d => d.ID.Equals(myDSID));
                if (myself == null)
                    return;

                myself.RepositoryID = newRepoID.ToString();
                OptionService.SaveOptions(true);

                RepositoryManager.ChangeRepository(newRepoID);
                UIService.FrmMain.RefreshRepositories();
                UIService.RefreshView();

            }, 100);
        }

        /// <summary>
        /// Restores the cache ID and version from the offline engine only when cache-only offline
        /// is allowed, an engine exists, it has a non-empty cache ID and it is not expired;
        /// otherwise the current cache values are kept.
        /// </summary>
        protected virtual void LoadConnectionCache()
        {
            if (!OfflineManager.AllowOffline(this, OfflineMode.OfflineCacheOnly, true))
                return;

            if (OfflineEngine == null)
                return;

            if (OfflineEngine.CacheID == Guid.Empty)
                return;

            if (OfflineEngine.IsExpired)
                return;

            // The ID is stored as GUID text; reads still return empty while caching is disabled.
            ConnectionCacheID = OfflineEngine.CacheID.ToString();
            ConnectionCacheVersion = OfflineEngine.Version;
        }

        protected virtual void OfflineChanged()
        {
        }

        protected virtual BaseResultEntity SaveLicense(DataSourceLicense[] licenses)
        {
            return new SaveInfoEntity(SaveResult.NotImplemented);
        }

        /// <summary>
        /// Counts connections that carry an image; each connection counts once.
        /// </summary>
        private static int GetCustomImageCount()
        {
            int customImages = 0;

            foreach (var connection in ConnectionService.Connections)
            {
                if (connection.HasImage)
                    customImages++;
            }

            return customImages;
        }

        private static long GetDataSourceSettingSize()
        {
            return SerializationManager.SaveObjectToBytes(DataSourceService.DataSourceSettings).Length;
        }

        /// <summary>
        /// Measures size by exporting all connections to a temporary .rdm file, reading its length
        /// and deleting it.
        /// </summary>
        private static long GetDataSourceSize()
        {
            var fileName = FileService.TempDirectory + "test.rdm";
            ImportExportService.ExportToRDMFile(fileName, ConnectionService.Connections);
            var size = FileUtils.GetFileSize(fileName);
            File.Delete(fileName);
            return size;
        }

        /// <summary>
        /// A connection counts once: either it has an RTF description, or it is a secure-note data
        /// entry whose note type is RTF and whose RTF body is not empty.
        /// </summary>
        private static int GetRTFNoteCount()
        {
            int rtfNotesCount = 0;

            foreach (var connection in ConnectionService.Connections)
            {
                if (!string.IsNullOrEmpty(connection.DescriptionRtf))
                    rtfNotesCount++;
                else if (connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.HasType(DataEntryConnectionType.SecureNote) && connection.DataEntry.SecureNoteType == SecureNoteType.RTF && !string.IsNullOrEmpty(connection.DataEntry.SecureNoteRtf))
                    rtfNotesCount++;
            }

            return rtfNotesCount;
        }

        /// <summary>
        /// Null overrides count as zero bytes; otherwise the size is that of the serialized string.
        /// </summary>
        private static long GetUserSpecificSettingSize()
        {
            var data = ConnectionOverrideService.ConnectionUserOverridesSaverString;
            return data == null? 0 : SerializationManager.SaveObjectToBytes(data).Length;
        }
        #endregion

        #region Local Method
        /// <summary>
        /// Fixed key shared by every EncryptBasic and DecryptBasic call in this class; the Safe
        /// values written by any setter here can only be read back with the same key.
        /// </summary>
        private static string Key()
        {
            return "{ENCRYPTION-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Returns the message of a plain exception. An AggregateException is flattened
        /// recursively: each inner message that is not empty is kept, and they are joined with
        /// newlines. Null is returned for a null exception or when no inner message survives. For
        /// example, an aggregate of an exception "a" and a nested aggregate holding "b" gives "a"
        /// and "b" on two lines.
        /// </summary>
        private string GetExceptionMessage(Exception exception)
        {
            if (exception == null)
                return null;

            var ae = exception as AggregateException;
            if (ae == null)
                return exception.Message;

            var innerMessages = new List<string>();
            foreach (var innerException in ae.InnerExceptions)
            {
                var message = GetExceptionMessage(innerException);
                if(!string.IsNullOrEmpty(message))
                    innerMessages.Add(message);
            }

            if (ArrayUtils.IsNullOrEmpty(innerMessages))
                return null;

            // Aggregate without a seed is safe here because the empty case returned above.
            return innerMessages.Aggregate((p, n) => p + Environment.NewLine + n);
        }
        #endregion

        #region IImageItem Members

        /// <summary>
        /// The interface's single image maps to the small image of the derived type.
        /// </summary>
        IImage IImageItem.Image
        {
            get { return ImageSmall; }
        }

        #endregion

        #region IImageItem Members

        /// <summary>
        /// Dashboard image shared by all data source types unless overridden.
        /// </summary>
        [XmlIgnore]
        public virtual Core.Graphics.IImage DashboardImageLarge
        {
            get { return ImageResources.DashboardDataSourcesLarge; }
        }

        public abstract IImage ImageLarge { get; }

        public abstract IImage ImageSmall { get; }

        #endregion

        /// <summary>
        /// By default the private vault is an XML data source created by DataSourceService.
        /// </summary>
        public virtual BaseConnectionDataSource CreatePrivateVaultDataSource()
        {
            return DataSourceService.CreatePrivateVaultXmlDataSource();
        }

        #region IConnectionDataSource Members

        public abstract DataSourceCategory DataSourceCategory { get; }

        public abstract DataSourceCategoryDetail DataSourceCategoryDetail { get; }

        public abstract DataSourceType DataSourceType { get; }

        public abstract DataSourceUsage DataSourceUsage { get; }

        public abstract string SvgName { get; }

        public abstract string TypeName { get; }

        /// <summary>
        /// The three storage members below are the minimum a derived type must implement;
        /// SaveConnections builds on SaveConnection.
        /// </summary>
        public abstract bool DeleteConnection(Connection connection);

        public abstract Connection[] GetConnections();

        public abstract bool? SaveConnection(Connection connection);
        
        #endregion

        /// <summary>
        /// Describes a single file to migrate between editions, with source and destination paths
        /// and the data source it belongs to.
        /// </summary>
        public class EditionMigrationFileInformation
        {
            public EditionMigrationFileInformation(BaseConnectionDataSource dataSource)
            {
                Datasource = dataSource;
            }

            public BaseConnectionDataSource Datasource { get; set; }

            public string Destination { get; set; }

            /// <summary>
            /// Checks the file system on each read, so the result changes if the destination is
            /// created or removed after this object is built.
            /// </summary>
            public bool IsConflicted
            {
                get { return File.Exists(this.Destination); }
            }

            public string Source { get; set; }

            public virtual void Migrate() { }
        }
    }
}
