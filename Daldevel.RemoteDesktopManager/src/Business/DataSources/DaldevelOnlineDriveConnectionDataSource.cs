/*
 * Keeps a list of connections in an XML file that exists both on an online drive and as a local
 * copy, downloading the file before each read and uploading it after each write. GetConnections
 * first calls RefreshFromDaldevelOnlineDrive, which asks for the remote file only if it changed
 * since the stored timestamp and overwrites the local copy with it, and then parses the local
 * copy. Saves rebuild the whole list, serialize it, upload it and then rewrite the local copy.
 * Between BeginBatch and EndBatch, edits go to an in-memory list instead, and only the closing
 * EndBatch writes it. The drive URL can only be obtained after Login or GetDataSourceSettings has
 * set IsLogged, because DaldevelDriveFileUrl returns null while logged out and a null URL sends
 * the data source offline. A FileSystemWatcher on the local copy switches back online and
 * refreshes the main view whenever that file is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.Cryptography;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.Utils;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Daldevel Online Drive is an hybrid datasource. As the name implies it requires internet connectivity to share file and a log in to Remote Desktop Manager Online.
    /// </summary>
    [XmlSerializerAssembly("Services.XmlSerializers")]
    [Serializable()]
    public class DaldevelOnlineDriveConnectionDataSource : BaseXmlConnectionDataSource, IDaldevelOnlineDriveConnectionDataSource, ICloudDataSource
    {
        #region Constants

        public const string DefaultServer = "https://cloud.example";

        #endregion

        #region Variables

        /// <summary>
        /// Created lazily by Client. GetDataSourceSettings can replace it with the shared web
        /// proxy, and Logoff resets it without discarding it.
        /// </summary>
        private IRDMOClient client;
        /// <summary>
        /// Working copy of every connection while a batch is open. BeginBatch fills it from
        /// GetConnections, and EndBatch saves it once the outermost batch closes.
        /// </summary>
        private readonly List<Connection> batchConnections = new List<Connection>();
        /// <summary>
        /// Watches the local copy for writes. Its EnableRaisingEvents flag also tells
        /// StartLocalWatch that watching has already started, and the change handler turns it off
        /// while it runs.
        /// </summary>
        private readonly FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
        /// <summary>
        /// Cached remote URL of the file. It is cleared when a download returns null or Forbidden,
        /// and when an upload fails authentication, so the next read of DaldevelDriveFileUrl asks
        /// the client for a new one.
        /// </summary>
        private string daldevelDriveFileUrl;
        private string fileName;
        /// <summary>
        /// Cached local path built by FullFileName. Setting FileName or UserName clears it so that
        /// it is rebuilt.
        /// </summary>
        private string fullFileName;
        /// <summary>
        /// Makes the download overwrite and the save write of the local copy run one at a time
        /// within this instance.
        /// </summary>
        private readonly object fileWriteLock = new object();
        /// <summary>
        /// Set only while a Forbidden response is being retried, so a second Forbidden inside the
        /// retry does not recurse again.
        /// </summary>
        private bool isRetryingRefresh;
        /// <summary>
        /// Set only while an upload is retried after an authentication failure, which limits the
        /// retry to one attempt.
        /// </summary>
        private bool isRetryingUpload;
        /// <summary>
        /// A null or empty value makes the Server property fall back to DefaultServer.
        /// </summary>
        private string server;
        private string userName;

        #endregion

        #region Constructor

        /// <summary>
        /// The remote timestamp starts at DateTime.MinValue, so nothing from an earlier download is
        /// assumed. The Server setting starts unset, so Server reports DefaultServer.
        /// </summary>
        public DaldevelOnlineDriveConnectionDataSource()
        {
            CompressContent = true;
            AutoRefreshInterval = 30;
            UseDefaultDaldevelOnlineCredentials = IsDefaultDaldevelOnlineCredentialsSupported;
            DevolutionOnlineDriveFileDateTime = DateTime.MinValue;
            server = null;
        }

        #endregion

        #region Override Properties

        public override Boolean AllowCustomImageDefaultValue
        {
            get { return false; }
        }

        public override Core.Graphics.IImage DashboardImageLarge
        {
            get { return ImageResources.DashboardDODLarge; }
        }

        public override Core.Graphics.IImage ImageLarge
        {
            get { return ImageResources.DataSourceDODLarge; }
        }

        public override Core.Graphics.IImage ImageSmall
        {
            get { return ImageResources.DataSourceDODSmall; }
        }

        public override bool IsAutoRefreshSupported
        {
            get { return false; }
        }

        /// <summary>
        /// When we are offline on of our custom offline files is loaded
        /// </summary>
        public override bool IsCustomOffline
        {
            get { return true; }
        }

        public override bool IsCustomOfflineModeAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Excluded from XML serialization, so the login state is never saved with the data source
        /// settings.
        /// </summary>
        [XmlIgnore]
        public override bool IsLogged
        {
            get { return base.IsLogged; }
            set { base.IsLogged = value; }
        }

        /// <summary>
        /// Support bakcup of all or some connections
        /// </summary>
        public override bool SupportBackup { get { return true; } }

        public override bool SupportDataSourceInfoHtml
        {
            get { return true; }
        }

        public override bool SupportMasterKey
        {
            get { return true; }
        }

        public override bool SupportOfflineMode
        {
            get { return true; }
        }

        /// <summary>
        /// The Svg name/file used by the UX/UI
        /// </summary>
        public override string SvgName { get { return SvgNames.DOD; } }

        /// <summary>
        /// The type of the datasource encapsulates and help to manage the data
        /// </summary>
        public override string TypeName { get { return BusinessResources.DataSourceType_DOD; } }

        /// <summary>
        /// Dictate if the credentials should be use
        /// </summary>
        [DefaultValue(true)]
        public bool UseDefaultDaldevelOnlineCredentials { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Kept only in encoded form in SafeApplicationPassword. The getter and the setter choose
        /// between master-key encryption and plain Base64 using the same option check, so a value
        /// written under one option setting may not decode under another. A decrypt exception is
        /// only logged, and the getter then returns an empty string.
        /// </summary>
        [XmlIgnore]
        public string ApplicationPassword
        {
            get
            {
                if (string.IsNullOrEmpty(SafeApplicationPassword))
                {
                    return string.Empty;
                }

                var result = string.Empty;

                if (OptionManager.Options.ApplicationPasswordEncrypt && OptionManager.Options.EncryptionInfo != null)
                {
                    try
                    {
                        result = Managed.DecryptWithKeyAsUtf8String(SafeApplicationPassword, AdvancedEncryptionManager.Masterkey);
                    }
                    catch (Exception exception)
                    {
                        LogManager.LogDebug(exception);
                    }
                }
                else
                {
                    result = Encoding.UTF8.GetString(SafeApplicationPassword.DecodeBase64());
                }

                return result;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeApplicationPassword = string.Empty;
                    return;
                }

                if (OptionManager.Options.ApplicationPasswordEncrypt
                    && OptionManager.Options.EncryptionInfo != null)
                {
                    try
                    {
                        // If encryption throws, the exception is logged and
                        // SafeApplicationPassword keeps its previous value.
                        SafeApplicationPassword = Managed.EncryptWithKeyAsBase64String(value, AdvancedEncryptionManager.Masterkey, CipherVersion.Latest);
                    }
                    catch (Exception exception)
                    {
                        LogManager.LogDebug(exception);
                    }
                }
                else
                {
                    SafeApplicationPassword = Encoding.UTF8.GetBytes(value).EncodeBase64();
                }
            }
        }

        /// <summary>
        /// Built once for the UserName current at first access. Changing UserName afterwards does
        /// not rebuild the client.
        /// </summary>
        public IRDMOClient Client
        {
            get
            {
                if (client == null)
                {
                    client = CloudManager.CreateWebClient(this, UserName);
                }
                return client;
            }
        }

        /// <summary>
        /// Defines how the user is connected to the datasource
        /// </summary>
        [DefaultValue(RDMOConnectionMode.DefaultConnection)]
        public RDMOConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// Return our unique type id
        /// </summary>
        public override DataSourceType DataSourceType
        {
            get { return DataSourceType.DaldevelOnline; }
        }

        /// <summary>
        /// This datasource can be use for code or a normal datasource by THE UI
        /// </summary>
        public override DataSourceUsage DataSourceUsage
        {
            get { return DataSourceUsage.All; }
        }

        /// <summary>
        /// Setting a new name clears the cached local path, so FullFileName rebuilds it with the
        /// new name.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                fullFileName = null;
            }
        }

        /// <summary>
        /// Builds the local path as user, a hyphen, an optional "private-" and FileName, placed in
        /// the data source directory. For example, user "user1" with PrivateVaultMode on and
        /// FileName "connections.dod" gives "user1-private-connections.dod". When the network is up
        /// and a bearer token exists, the user part comes from the token's "usr" claim; otherwise
        /// it comes from UserName.
        /// </summary>
        public string FullFileName
        {
            get
            {
                if (string.IsNullOrEmpty(fullFileName))
                {
                    string userFile = UserName;
                    if (PingManager.GetIsNetworkAvailable() && !string.IsNullOrEmpty(Client.BearerToken))
                    {
                        var tokenString = Client.BearerToken;
                        var token = new JwtSecurityTokenHandler().ReadJwtToken(tokenString);
                        // First throws if the token carries no "usr" claim.
                        userFile = token.Claims.First(claim => claim.Type == "usr").Value;
                    }

                    //Logged in mode or Not Logged in mode
                    if (String.IsNullOrEmpty(userFile))
                    {
                        // With no user known, the directory is searched for
                        // "*-[private-]FileName". The path is used only when exactly one file
                        // matches; zero or several matches leave it null, and it is searched again
                        // on the next access.
                        var localDir = FileManager.GetDataSourceDirectory(this);

                        //Since we don't have a username we will look in the folder and retrieve the file that match the file name
                        var files = Directory.GetFiles(localDir, "*-" + (PrivateVaultMode ? "private-" : string.Empty) + FileName);
                        if (files.Length == 1)
                        {
                            fullFileName = files[0];
                        }
                    }
                    else
                    {
                        // Once built, the path stays cached even if the token's user later
                        // differs, until FileName or UserName is set again.
                        fullFileName = FileUtils.TrimIllegalFileChars(userFile + "-" + (PrivateVaultMode ? "private-" : string.Empty) + FileName);
                        fullFileName = FileUtils.Combine(FileManager.GetDataSourceDirectory(this), fullFileName);
                    }
                }

                return fullFileName;
            }
        }

        [XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; private set; }

        /// <summary>
        /// Adds "private-" to the local file name and makes HasSessionChanged always report a
        /// change.
        /// </summary>
        public bool PrivateVaultMode { get; set; }

        public bool RequiresCloudAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// Persisted form of ApplicationPassword. Its format depends on the encryption options in
        /// force when it was written.
        /// </summary>
        public string SafeApplicationPassword { get; set; }

        /// <summary>
        /// Falls back to DefaultServer whenever no custom server is stored.
        /// </summary>
        public string Server
        {
            get
            {
                if (string.IsNullOrEmpty(server))
                {
                    return DefaultServer;
                }

                return server;
            }
            set { server = value; }
        }

        /// <summary>
        /// Setting the user clears the cached local path but keeps any client that already exists.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                fullFileName = null;
            }
        }

        /// <summary>
        /// Our list of connection when using Save/BeginBatch
        /// </summary>
        private List<Connection> BatchConnections
        {
            get { return batchConnections; }
        }

        public Boolean IsDefaultDaldevelOnlineCredentialsSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Last-Modified time of the last accepted download. It is the baseline for the next
        /// conditional request and is saved with the options.
        /// </summary>
        private DateTime DevolutionOnlineDriveFileDateTime { get; set; }

        /// <summary>
        /// Returns null when there is no internet, when not logged in, or when the client throws a
        /// WebException. Callers treat null as a reason to go offline. A URL that was obtained is
        /// cached until one of the failure paths clears it. Exceptions other than WebException
        /// propagate.
        /// </summary>
        private string DaldevelDriveFileUrl
        {
            get
            {
                if (!BusinessManager.ApplicationService.IsInternetConnected)
                {
                    return null;
                }

                if (!IsLogged)
                {
                    return null;
                }

                if (!String.IsNullOrEmpty(daldevelDriveFileUrl))
                {
                    return daldevelDriveFileUrl;
                }

                try
                {
                    daldevelDriveFileUrl = Client.GetDriveConnectionsFileUrl(FileName);
                    return daldevelDriveFileUrl;
                }
                catch (WebException exception)
                {
                    LogManager.LogSilentError(exception);
                }

                return null;
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// XmlSerializer calls this by naming convention, so Server is written only when a custom,
        /// non-default value is stored.
        /// </summary>
        public bool ShouldSerializeServer()
        {
            return !string.IsNullOrEmpty(server) && Server != DefaultServer;
        }

        #endregion

        #region Methods

        public override Boolean HasSessionChanged()
        {
            // In private vault mode the session is always reported as changed, whatever the base
            // class would decide.
            if (PrivateVaultMode)
            {
                return true;
            }

            return base.HasSessionChanged();
        }

        /// <summary>
        /// Part of the file loading system. This method is only called when we are offline and want to load a specific custom offline file.
        /// <para></para>
        /// Since that custom offline file can only work with the current encryption key and version, specific datasource/custom datasource can overideded this method
        /// </summary>
        /// <returns>Collection of connection read from the local file</returns>
        public override IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            // Reads only the local copy and never contacts the drive. It returns an empty array
            // when the copy does not exist yet.
            using (DebugStopwatchManager.Create())
            {
                //file doesn't exist
                if (!File.Exists(FullFileName))
                {
                    return new Connection[0];
                }

                return LoadData();
            }
        }

        /// <summary>
        /// Check if the user is logged and if the datasource allow it
        /// </summary>
        public override void Login()
        {
            // Returns at once if already logged in. Otherwise it logs in through SetLoginInfo,
            // which honours AlwaysAskForPassword, and maps each result. Success and OutOfTrial
            // store the client header and set IsLogged, and OutOfTrial also warns about the grace
            // period. Subscription and data-source problems show a message and throw
            // UserCancelConnectionException. Account and credential problems throw
            // ActionFailedRetryException, and any unlisted result is treated as bad credentials.
            if (IsLogged)
            {
                return;
            }

            LoginInfo = null;

            SetLoginInfo(AlwaysAskForPassword);
            RDMOManager.ProcessMessages(LoginInfo);

            switch (LoginInfo.Result)
            {
                case RDMOLoginResult.Success:
                case RDMOLoginResult.OutOfTrial:
                {
                    // The header must be stored before IsLogged is set, because later drive URL
                    // requests go through this client.
                    Client.PersistHeader(LoginInfo);
                    IsLogged = true;
                    if (LoginInfo.Result == RDMOLoginResult.OutOfTrial)
                    {
                        UIService.ShowMessage(MsgResources.YourRemoteDesktopManagerOnlineSubscriptionIsExpiredYouAreInGracePeriod);
                    }
                    break;
                }

                case RDMOLoginResult.SubscriptionInvalidMissingAssigningBit:
                {
                    UIService.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceIsDisabled);
                    throw new UserCancelConnectionException();
                }
                case RDMOLoginResult.SubscriptionInvalidOnlyOwnerCanConnect:
                {
                    UIService.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceSubscriptionIsExpiredOnlyTheOwnerCanConnect);
                    throw new UserCancelConnectionException();
                }
                case RDMOLoginResult.InvalidSignature:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheCurrentDataSourceSubscriptionIsInvalid);
                    throw new UserCancelConnectionException();
                }
                case RDMOLoginResult.TooManyUserUsed:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TooManyUsersConfiguredForTheCurrentRemoteDesktopManagerOnlineSubscription);
                    throw new UserCancelConnectionException();
                }
                case RDMOLoginResult.TheUserIsDisabled:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheUserIsDisabled);
                    throw new ActionFailedRetryException();
                }
                case RDMOLoginResult.TheUserIsLocked:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheUserIsLocked);
                    throw new ActionFailedRetryException();
                }
                case RDMOLoginResult.TheUserIsNotFound:
                {
                    UIService.ShowErrorMessage(MsgResources.TheUserIsNotFound);
                    IsLogged = false;
                    throw new ActionFailedRetryException();
                }
                case RDMOLoginResult.TheUserIsNotApproved:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheUserIsNotApproved);
                    throw new ActionFailedRetryException();
                }
                case RDMOLoginResult.BadDS:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.InvalidOrDeletedDataSource);
                    throw new UserCancelConnectionException();
                }
                default:
                {
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials);
                    throw new ActionFailedRetryException();
                }
            }
        }

        /// <summary>
        /// Null-conditional call, so nothing happens when the main form does not exist.
        /// </summary>
        private static void Refresh()
        {
            UIService.FrmMain?.RefreshView(true);
        }

        /// <summary>
        /// Runs the client login through ThreadManager behind a wait indicator. The session label
        /// passed to the client is TypeName, a hyphen, and Name.
        /// </summary>
        private void SetLoginInfo(bool forcePromptLucid)
        {
            using (new WaitProgressHandler(MsgResources.ConnectingToRemoteDesktopManagerOnline, 500))
            {
                LoginInfo = ThreadManager.InvokeAndReturn(() => Client.Login(UserName, null, forcePromptLucid, TypeName + " - " + Name, ApplicationPassword), false, true);
            }
        }

        /// <param name="resetCredentials"></param>
        public override void Logoff(bool resetCredentials = true)
        {
            // Clears the base credentials first, then marks this instance logged out and resets
            // the client. The cached drive URL is not cleared here, but DaldevelDriveFileUrl
            // returns null anyway while IsLogged is false.
            base.Logoff(resetCredentials);

            IsLogged = false;
            Client.ResetWebClient();
        }

        /// <summary>
        /// Allow to get the specialize set of setting from a specific connection
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            // Throws NoInternetException only when there is no connection and offline mode is
            // disabled; otherwise it carries on so that an offline copy can be used.
            if (!BusinessManager.ApplicationService.IsInternetConnected && OfflineMode == OfflineMode.Disabled)
            {
                throw new NoInternetException();
            }

            try
            {
                if (!IsLogged)
                {
                    // Reuses the application-wide online session when the user name matches and is
                    // not blank, and the password is not always asked for.
                    if (!AlwaysAskForPassword && RDMOManager.IsLogged && (UserName == RDMOManager.LoggedUserName) && !string.IsNullOrWhiteSpace(UserName))
                    {
                        // If the shared proxy is not an RDMOWebApiClient, the cast gives null and
                        // a full Login runs instead.
                        client = RDMOManager.WebProxy as RDMOWebApiClient;
                        if (client == null)
                        {
                            Login();
                        }
                        else
                        {
                            IsLogged = true;
                        }
                    }
                    else
                    {
                        Login();
                    }

                    // A login the user cancelled does not throw by itself, so the client flag is
                    // checked here and turned into UserCancelConnectionException.
                    if (Client.UserCanceled)
                    {
                        throw new UserCancelConnectionException();
                    }
                }

                return base.GetDataSourceSettings();
            }
            catch (ActionFailedRetryException exception)
            {
                LogManager.LogDebug(exception);
                throw;
            }
            catch (RDMSLoginException exception)
            {
                LogManager.LogDebug(exception);
                throw;
            }
        }

        /// <summary>
        /// Create a copy of the current datasource.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            // Copies this instance's settings into the argument, not the reverse. The password
            // goes through the getter and setter, so it is re-encoded under the current options.
            // Setting UserName and FileName also clears the target's cached path.
            base.Assign(dataSource);

            var ds = dataSource as DaldevelOnlineDriveConnectionDataSource;
            if (ds == null)
            {
                return;
            }

            ds.UseDefaultDaldevelOnlineCredentials = this.UseDefaultDaldevelOnlineCredentials;
            ds.UserName = this.UserName;
            ds.FileName = this.FileName;
            ds.MasterKeyPassword = this.MasterKeyPassword;
            ds.ConnectionMode = this.ConnectionMode;
            ds.AlwaysAskForPassword = this.AlwaysAskForPassword;
            ds.ApplicationPassword = this.ApplicationPassword;
            ds.Server = Server;
        }

        /// <summary>
        /// A lot of datasource don't dferentiate the insert/update/remove. What is the better way to see it is as saving a batch of connections.
        /// <para></para>
        /// All those method are helping the datasource when saving a lot of items in a batch.
        /// <para></para>
        /// Work well in conjunction with EndBatch()
        /// </summary>
        public override void BeginBatch()
        {
            // Only the outermost BeginBatch loads the list, so nested calls keep edits made so
            // far. Loading goes through GetConnections, which also downloads the latest file and
            // starts the watcher.
            if (!IsInBatch)
            {
                var connections = GetConnections();
                BatchConnections.Clear();
                BatchConnections.AddRange(connections);
            }

            base.BeginBatch();
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            UserName = string.Empty;
        }

        /// <param name="connection">your connection need a valid ID otherwise nothing will be remove. Please that to match on Id AND datasource ID</param>
        public override bool DeleteConnection(Connection connection)
        {
            // Outside a batch, the list is rebuilt from GetConnections, which downloads first.
            // Inside a batch, the shared batch list is edited and SaveData only returns true.
            List<Connection> list;

            if (IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = new List<Connection>();
                var connections = GetConnections();
                if (!ArrayUtils.IsNullOrEmpty(connections))
                {
                    list.AddRange(connections);
                }
            }

            DoRemove(list, connection);

            return SaveData(list);
        }

        /// <summary>
        /// ALWAYS call this method if you called BeginBatch()
        /// </summary>
        public override void EndBatch()
        {
            // The base call runs first so that IsInBatch reflects the reduced nesting. Only when
            // the last batch closes is the list written and uploaded.
            base.EndBatch();

            if (!IsInBatch)
            {
                SaveData(BatchConnections);
            }
        }

        /// <summary>
        /// Get all connections from the file
        /// </summary>
        /// <remarks>
        /// Can throw UserCancelConnectionException / InternetNotSeamsAvailableException / RdmsLoginException
        /// </remarks>
        public override Connection[] GetConnections()
        {
            // The finally block starts the local watcher even when the download or the parsing
            // throws. A missing local copy, for example on first use while offline, gives an empty
            // array.
            LogManager.LogDebug("DOD.loading", DebugLevel.Datasource);

            try
            {
                using (DebugStopwatchManager.Create("DOD.GetConnections"))
                {
                    RefreshFromDaldevelOnlineDrive();
                    if (!File.Exists(FullFileName))
                    {
                        return new Connection[0];
                    }

                    return LoadData();
                }
            }
            finally
            {
                StartLocalWatch(FullFileName);
            }
        }

        /// <summary>
        /// Couple of datasource using a file
        /// </summary>
        /// <returns>null if no file involve</returns>
        public override string GetDataSourceFileName()
        {
            return FullFileName;
        }

        /// <summary>
        /// Read all connection from a local file
        /// </summary>
        /// <returns>XML string representing an active datasource</returns>
        public string GetXmlConnections()
        {
            // Returns the raw file text instead of parsed connections. Unlike GetConnections, any
            // exception is logged and turned into an empty string.
            LogManager.LogDebug("DOD.loading", DebugLevel.Datasource);

            try
            {
                using (DebugStopwatchManager.Create("DOD.GetConnections"))
                {
                    RefreshFromDaldevelOnlineDrive();
                    if (!File.Exists(FullFileName))
                    {
                        return string.Empty;
                    }

                    StartLocalWatch(FullFileName);

                    return ReadFileName();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return string.Empty;
        }

        public override bool? RestoreConnections(Connection[] connections)
        {
            // Replaces the whole file with the given connections and keeps nothing from the
            // current content.
            var list = new List<Connection>(connections);
            return SaveData(list);
        }

        public override bool? SaveConnection(Connection connection)
        {
            // On an IOException the user is asked whether to retry. Yes waits briefly and tries
            // once more, and a second failure propagates. No rethrows the original exception.
            using (DebugStopwatchManager.Create("DOD.SaveConnection"))
            {
                try
                {
                    return DoSave(connection);
                }
                catch (IOException)
                {
                    if (UIService.ShowYesNoQuestionMessage(MsgResources.UnableToSaveLockedByAnotherProcess) == DialogResult.Yes)
                    {
                        UIService.Sleep(1000);
                        return DoSave(connection);
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Create a datasource filename
        /// </summary>
        public override void SetDefaultSettings()
        {
            // Fills Name and FileName only when they are empty, so existing settings survive.
            base.SetDefaultSettings();

            if (string.IsNullOrEmpty(Name))
            {
                Name = UIResources.lblDaldevelOnlineDrive;
            }

            if (string.IsNullOrEmpty(FileName))
            {
                FileName = "connections.dod";
            }
        }

        /// <summary>
        /// Reverses SecondPassEncrypt with the same key and salt. Null or empty values pass through
        /// unchanged.
        /// </summary>
        protected override string SecondPassDecrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var key = UploadKey();
            return EncryptionManager.DecryptWithSalt(value, key, Guid.Empty.ToString());
        }

        /// <summary>
        /// Null or empty values are returned as they are, so they stay distinguishable after the
        /// round trip.
        /// </summary>
        protected override string SecondPassEncrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var key = UploadKey();
            return EncryptionManager.EncryptWithSalt(value, key, Guid.Empty.ToString());
        }

        /// <summary>
        /// Fixed key shared by both second-pass methods. Changing it would stop either method from
        /// reading values the other wrote earlier.
        /// </summary>
        private static string UploadKey()
        {
            return "{UPLOAD-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Works as an upsert: any entry matching the connection is removed before it is added, so
        /// saving an existing connection replaces it instead of duplicating it. Outside a batch,
        /// the base list comes from GetConnections, so the save starts from the latest downloaded
        /// copy.
        /// </summary>
        private bool? DoSave(Connection connection)
        {
            LogManager.LogDebug("DOD.saving", DebugLevel.Datasource);

            List<Connection> list;

            if (IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = GetConnections().ToList();
            }

            DoRemove(list, connection);
            DoAdd(list, connection);

            return SaveData(list);
        }

        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            LogManager.LogDebug("DOD.WatchLocal - changed", DebugLevel.Datasource);

            // Events are turned off first so the download and refresh that follow do not raise
            // more callbacks for their own writes. Writes made by SaveData and by downloads also
            // arrive here.
            fileSystemWatcher.EnableRaisingEvents = false;

            //We are no longer the current datasource
            if (ConnectionManager.DataSource != this)
            {
                // Returning here leaves the watcher disabled. The next GetConnections call turns
                // it back on through StartLocalWatch.
                return;
            }

            ThreadManager.Invoke(() =>
                {
                    OfflineManager.GoOnline();
                    Refresh();

                    // Events are turned back on only after the marshalled refresh has run.
                    fileSystemWatcher.EnableRaisingEvents = true;
                });
        }

        /// <summary>
        /// A null response counts as good. A response whose body is empty or has angle brackets
        /// counts as bad and is logged. An exception while reading the body is logged and treated
        /// as good.
        /// </summary>
        private bool IsBadResponse(ModifiedSinceResponse response)
        {
            using (DebugStopwatchManager.Create("DOD.IsBadResponse"))
            {
                if (response == null)
                {
                    return false;
                }

                try
                {
                    var body = response.Body;

                    if (string.IsNullOrEmpty(body))
                    {
                        LogBadResponse(response);
                        return true;
                    }

                    //check if body is html
                    if (body.Contains("<") ||
                        body.Contains(">"))
                    {
                        LogBadResponse(response);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Parses the current local copy; callers check first that the file exists.
        /// </summary>
        private Connection[] LoadData()
        {
            var contents = ReadFileName();
            return ReadXml(contents);
        }

        /// <summary>
        /// Logs nothing unless data-source debugging is on. The body is logged only when the
        /// response has bytes.
        /// </summary>
        private void LogBadResponse(ModifiedSinceResponse response)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Datasource))
            {
                return;
            }

            var code = response.StatusCode.ToString();
            LogManager.LogDebug("DOD.loading - Status Code: " + code, DebugLevel.Datasource);
            if (ArrayUtils.IsNullOrEmpty(response.ByteArray))
            {
                return;
            }

            LogManager.LogDebug("DOD.loading - Response body: " + (response.Body ?? "NULL"), DebugLevel.Datasource);
        }
        
        private string ReadFileName()
        {
            return FileUtils.ReadAllText(FullFileName);
        }


        /// <summary>
        /// Sends a conditional request using the stored timestamp. NotModified keeps the local
        /// copy. Forbidden clears the cached URL and retries once with a new one. OK with a usable
        /// body saves the new timestamp and overwrites the local copy. Any other status is only
        /// logged. With no URL available, the data source goes offline and the local copy is left
        /// as is.
        /// </summary>
        private void RefreshFromDaldevelOnlineDrive()
        {
            if (string.IsNullOrEmpty(DaldevelDriveFileUrl))
            {
                OfflineManager.GoOffline(this, true);
                return;
            }

            var response = WebBrowserManager.ReadBytesFromWebIfModifiedSince(DaldevelDriveFileUrl, DevolutionOnlineDriveFileDateTime);
            if (response == null)
            {
                // A null response clears the cached URL but, unlike a missing URL, does not switch
                // offline.
                daldevelDriveFileUrl = null;
                return;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.NotModified:
                    break;

                case HttpStatusCode.Forbidden:
                    daldevelDriveFileUrl = null;
                    if (!isRetryingRefresh)
                    {
                        isRetryingRefresh = true;
                        try
                        {
                            RefreshFromDaldevelOnlineDrive();
                        }
                        finally
                        {
                            isRetryingRefresh = false;
                        }
                    }
                    break;

                case HttpStatusCode.OK:
                {
                    if (ArrayUtils.IsNullOrEmpty(response.ByteArray))
                    {
                        break;
                    }

                    if (IsBadResponse(response))
                    {
                        break;
                    }

                    // The timestamp advances only when a body has been accepted, so an empty or
                    // rejected response is asked for again next time.
                    DevolutionOnlineDriveFileDateTime = response.LastModified;
                    LogManager.LogDebug($"DOD.WatchStorage({Task.CurrentId}) - file was updated : {response.LastModified}", DebugLevel.Datasource);
                    // The registered data source with the same ID may be a different object from
                    // this one, so the timestamp is copied to it before the options are saved.
                    // That keeps the timestamp in the saved options.
                    var ds = DataSourceManager.DataSources.FirstOrDefault(ds1 => ds1.ID == ID) as DaldevelOnlineDriveConnectionDataSource;
                    if (ds != null)
                    {
                        ds.DevolutionOnlineDriveFileDateTime = response.LastModified;
                        OptionManager.SaveOptions(true);
                    }

                    lock (fileWriteLock)
                    {
                        File.WriteAllBytes(FullFileName, response.ByteArray);
                    }

                    break;
                }

                default:
                {
                    LogBadResponse(response);
                    break;
                }
            }
        }

        /// <summary>
        /// Write a file on the DOD
        /// </summary>
        private bool SaveData(List<Connection> list)
        {
            // Inside a batch this reports success without writing, and EndBatch performs the real
            // save. An empty serialization returns false, with nothing uploaded or written. Upload
            // runs before the local write, and a failed upload only switches to offline mode, so
            // the local copy is still written and true is returned. The directory check comes
            // after the upload, so a missing directory returns false after the remote file has
            // already changed.
            if (IsInBatch)
            {
                return true;
            }

            var content = WriteXml(list.ToArray());

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            UploadToDaldevelOnlineDrive(content);

            var directoryName = Path.GetDirectoryName(FullFileName);
            if (!string.IsNullOrEmpty(directoryName)
                && !Directory.Exists(directoryName))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToSaveTheFileDirectoryDoesNotExistCrLfCrLf + directoryName);
                return false;
            }

            lock (fileWriteLock)
            {
                File.WriteAllText(FullFileName, content);
            }

            return true;
        }

        /// <summary>
        /// Returns early if the watcher is already raising events. The handler is removed before it
        /// is added, so repeated starts never attach it twice. Events are enabled only when the
        /// directory exists.
        /// </summary>
        private void StartLocalWatch(string file)
        {
            if (fileSystemWatcher.EnableRaisingEvents)
            {
                return;
            }

            LogManager.LogDebug("DOD.Watch local - started", DebugLevel.Datasource);

            fileSystemWatcher.Filter = Path.GetFileName(file);
            fileSystemWatcher.Path = Path.GetDirectoryName(file);
            fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
            fileSystemWatcher.Changed -= FileSystemWatcherOnChanged;
            fileSystemWatcher.Changed += FileSystemWatcherOnChanged;
            if (fileSystemWatcher.Path == null)
            {
                return;
            }

            fileSystemWatcher.EnableRaisingEvents = Directory.Exists(fileSystemWatcher.Path);
        }

        /// <summary>
        /// Try to upload the DOD
        /// </summary>
        private bool UploadToDaldevelOnlineDrive(string content)
        {
            // Returns true without uploading when there is no content or when offline, which
            // leaves only the local write. A StorageException with "AuthenticationFailure" clears
            // the cached URL and retries once. Any other failure, or a second authentication
            // failure, switches offline and returns false.
            if (string.IsNullOrEmpty(content))
            {
                return true;
            }

            //When Offline we will write in the local file only
            if (OfflineManager.IsOffline)
            {
                return true;
            }

            try
            {
                UploadText(content);
                return true;
            }
            catch (Microsoft.Azure.Storage.StorageException storageException)
            {
                LogManager.LogSilentError(storageException);
                if (storageException.RequestInformation.ErrorCode == "AuthenticationFailure" && !isRetryingUpload)
                {
                    daldevelDriveFileUrl = null;
                    isRetryingUpload = true;
                    try
                    {
                        return UploadToDaldevelOnlineDrive(content);
                    }
                    finally
                    {
                        isRetryingUpload = false;
                    }
                }

                OfflineManager.GoOffline(this, true);
                return false;
            }
            catch (Exception exception)
            {
                OfflineManager.GoOffline(this, true);
                LogManager.LogSilentError(exception);
                return false;
            }
        }

        /// <summary>
        /// Reads DaldevelDriveFileUrl, which may request a new URL if the cached one was cleared
        /// before a retry.
        /// </summary>
        private void UploadText(string content)
        {
            // upload the file to daldevel drive
            WebBrowserManager.SaveFileStreamToWeb(DaldevelDriveFileUrl, content);
        }

        public void ResetFileDateTime()
        {
            // Sets the stored timestamp one tick past DateTime.MinValue, older than any real
            // modification time, for the next conditional request.
            DevolutionOnlineDriveFileDateTime = new DateTime(1);
        }

        #endregion
        
        /// <summary>
        /// Re-encodes the stored password when the master key changes. It decodes with the old key,
        /// or as plain Base64 when the old key is null, and encodes with the new key, or as Base64
        /// when the new key is null. An empty or whitespace result leaves the stored value
        /// untouched, and any exception is logged with the old value kept.
        /// </summary>
        public void RekeyApplicationPassword(byte[] oldMasterKey, byte[] newMasterKey)
        {
            try
            {
                string value;
                if (oldMasterKey != null)
                {
                    value = Managed.DecryptWithKeyAsUtf8String(SafeApplicationPassword, oldMasterKey);
                }
                else
                {
                    value = Encoding.UTF8.GetString(SafeApplicationPassword.DecodeBase64());
                }

                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (newMasterKey != null)
                    {
                        SafeApplicationPassword = Managed.EncryptWithKeyAsBase64String(value, newMasterKey, CipherVersion.Latest);
                    }
                    else
                    {
                        SafeApplicationPassword = Encoding.UTF8.GetBytes(value).EncodeBase64();
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception);
            }
        }
    }
}
