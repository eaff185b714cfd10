/*
 * Client of the online service's JSON API. Almost every public method is a one-line wrapper that
 * names the call with nameof and packs its arguments into an anonymous object, so renaming a
 * method or parameter changes the call or field name sent. Calls pass through Call, which allows
 * one token refresh, then through Send and SendOnce, which build the HTTP request. Sign-in,
 * sign-out and the error and support messages use Send directly and never refresh. The credentials
 * are the shared state: the sign-in methods, LogoutLucid and the refresh handler replace or fill
 * them, and SetRequestHeaders reads their token on every request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.Server.ApiWrapper.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.Cloud.ApiWrapper
{
    /// <summary>
    /// The web API of the online service. Each call is a POST of its arguments as a JSON object
    /// to BaseAddress + the call's name (for instance .../api/SaveConnection), with the account's
    /// bearer token; the answer is the call's result entity in JSON. A refused token (401) asks
    /// OnRefreshToken once for new credentials and sends the call again; any other failure
    /// comes back as the WebException of the request.
    /// </summary>
    public class CloudWebClient
    {
        /// <summary>
        /// Null arguments are still sent as JSON nulls, and dates are converted to UTC in both
        /// directions. Answers are read with the same settings, so result types may keep non-public
        /// default constructors.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        public CloudWebClient(string baseAddress, DaldevelAuthenticationContext authenticationContext)
        {
            // A trailing slash is added only when missing, so ".../api" and ".../api/" both become
            // ".../api/" and the call name is appended directly.
            this.BaseAddress = baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/";
            this.AuthenticationContext = authenticationContext;
            // The credentials start out tied to the same context. A token comes later, from the
            // sign-in methods or the refresh handler.
            this.DaldevelLoginCredentials = new DaldevelLoginCredentials { AuthenticationContext = authenticationContext };
        }

        /// <summary>
        /// Asked for new credentials when the access token is refused.
        /// </summary>
        public event RefreshTokenHandler OnRefreshToken;

        /// <summary>
        /// Replaced by the three-argument Login; LogoutLucid copies it into the fresh credentials.
        /// </summary>
        public DaldevelAuthenticationContext AuthenticationContext { get; private set; }

        /// <summary>
        /// Always ends with a slash, and only the constructor sets it.
        /// </summary>
        public string BaseAddress { get; }

        /// <summary>
        /// Send retries a refused call only if, after the refresh handler runs, this holds a token
        /// that is non-empty and different from before.
        /// </summary>
        public DaldevelLoginCredentials DaldevelLoginCredentials { get; set; }

        /// <summary>
        /// Set when the user cancelled the sign-in of this client.
        /// </summary>
        public bool UserCanceled { get; set; }

        /// <summary>
        /// Byte arrays such as data go into the JSON as base64 strings, as Json.NET does for
        /// byte[].
        /// </summary>
        public SaveInfoEntity AddCustomInstaller(RDMOCustomInstaller customInstaller, byte[] data) => this.Call<SaveInfoEntity>(nameof(AddCustomInstaller), new { customInstaller, data });

        /// <summary>
        /// Each wrapper posts to the path of its own name, and the argument names, here logEntry,
        /// become the JSON property names the service reads.
        /// </summary>
        public SaveInfoEntity AddLogEntry(LogEntryEntity logEntry) => this.Call<SaveInfoEntity>(nameof(AddLogEntry), new { logEntry });

        public InfoDataEntity<RDMOApplyLicenseResult> ApplyLicense(string serial) => this.Call<InfoDataEntity<RDMOApplyLicenseResult>>(nameof(ApplyLicense), new { serial });

        /// <summary>
        /// The answer carries the same login type that Login returns.
        /// </summary>
        public InfoDataEntity<RDMOLoginEntity> ChangeDataSource(string dataSourceID) => this.Call<InfoDataEntity<RDMOLoginEntity>>(nameof(ChangeDataSource), new { dataSourceID });

        public SaveInfoEntity ChangeSecurityProvider(ConnectionInfoEntity[] connectionInfos, DataSourceSettingsEntity dataSourceSettings) => this.Call<SaveInfoEntity>(nameof(ChangeSecurityProvider), new { connectionInfos, dataSourceSettings });

        /// <summary>
        /// Delete calls answer with a DeleteInfoEntity, save calls with a SaveInfoEntity, and reads
        /// with an InfoDataEntity that wraps the data.
        /// </summary>
        public DeleteInfoEntity DeleteAttachment(AttachmentItem attachment) => this.Call<DeleteInfoEntity>(nameof(DeleteAttachment), new { attachment });

        public DeleteInfoEntity DeleteBackup(string dataSourceName) => this.Call<DeleteInfoEntity>(nameof(DeleteBackup), new { dataSourceName });

        /// <summary>
        /// The backup is named by its data source name and the history entry by its number.
        /// </summary>
        public DeleteInfoEntity DeleteBackupHistory(string dataSourceName, int historyId) => this.Call<DeleteInfoEntity>(nameof(DeleteBackupHistory), new { dataSourceName, historyId });

        public DeleteInfoEntity DeleteConnection(string connectionID) => this.Call<DeleteInfoEntity>(nameof(DeleteConnection), new { connectionID });

        public DeleteInfoEntity DeleteCustomInstaller(string customInstallerID) => this.Call<DeleteInfoEntity>(nameof(DeleteCustomInstaller), new { customInstallerID });

        /// <summary>
        /// Group and user deletions take the Guid of the record.
        /// </summary>
        public DeleteInfoEntity DeleteGroupInfo(Guid securityGroupId) => this.Call<DeleteInfoEntity>(nameof(DeleteGroupInfo), new { securityGroupId });

        /// <summary>
        /// All three filters are nullable. Because null values are included, any filter not given
        /// is sent as a JSON null.
        /// </summary>
        public DeleteInfoEntity DeleteHistory(Guid? connectionID, int? historyID, DateTime? date) => this.Call<DeleteInfoEntity>(nameof(DeleteHistory), new { connectionID, historyID, date });

        public DeleteInfoEntity DeleteUserInfo(Guid id) => this.Call<DeleteInfoEntity>(nameof(DeleteUserInfo), new { id });

        /// <summary>
        /// Asks for new credentials now, as after a refused token.
        /// </summary>
        public void ForceRefreshBearerToken()
        {
            // Does nothing without a handler, and unlike the refusal path in Send, nothing is
            // retried here.
            this.OnRefreshToken?.Invoke();
        }

        /// <summary>
        /// Calls with no arguments still post an empty JSON object.
        /// </summary>
        public InfoDataEntity<AccountInfoEntity> GetAccountInfo() => this.Call<InfoDataEntity<AccountInfoEntity>>(nameof(GetAccountInfo), new { });

        /// <summary>
        /// The document arrives as base64 in the JSON and is turned back into bytes.
        /// </summary>
        public InfoDataEntity<byte[]> GetAttachmentDocument(string connectionID, string attachmentID) => this.Call<InfoDataEntity<byte[]>>(nameof(GetAttachmentDocument), new { connectionID, attachmentID });

        public InfoDataEntity<AttachmentItem[]> GetAttachments(string connectionID) => this.Call<InfoDataEntity<AttachmentItem[]>>(nameof(GetAttachments), new { connectionID });

        public InfoDataEntity<string[]> GetBackupDataSources() => this.Call<InfoDataEntity<string[]>>(nameof(GetBackupDataSources), new { });

        public InfoDataEntity<RDMOBackupHistory[]> GetBackupHistory(string dataSourceName) => this.Call<InfoDataEntity<RDMOBackupHistory[]>>(nameof(GetBackupHistory), new { dataSourceName });

        public InfoDataEntity<CacheValues> GetConnectionCacheIDAndVersion(string dataSourceID) => this.Call<InfoDataEntity<CacheValues>>(nameof(GetConnectionCacheIDAndVersion), new { dataSourceID });

        public InfoDataEntity<string> GetConnectionOverridesHash() => this.Call<InfoDataEntity<string>>(nameof(GetConnectionOverridesHash), new { });

        public InfoDataEntity<ConnectionInfosEntity> GetConnectionsEx(byte[] version) => this.Call<InfoDataEntity<ConnectionInfosEntity>>(nameof(GetConnectionsEx), new { version });

        /// <summary>
        /// This call and the next return an address as a plain string in Data; nothing is
        /// downloaded here.
        /// </summary>
        public InfoDataEntity<string> GetCustomInstallerExeFileUrl(string customInstallerID) => this.Call<InfoDataEntity<string>>(nameof(GetCustomInstallerExeFileUrl), new { customInstallerID });

        public InfoDataEntity<string> GetCustomInstallerMsiFileUrl(string customInstallerID) => this.Call<InfoDataEntity<string>>(nameof(GetCustomInstallerMsiFileUrl), new { customInstallerID });

        public InfoDataEntity<RDMOCustomInstaller[]> GetCustomInstallers() => this.Call<InfoDataEntity<RDMOCustomInstaller[]>>(nameof(GetCustomInstallers), new { });

        public InfoDataEntity<RDMOCustomInstallerTemplate[]> GetCustomInstallerTemplates() => this.Call<InfoDataEntity<RDMOCustomInstallerTemplate[]>>(nameof(GetCustomInstallerTemplates), new { });

        public InfoDataEntity<RDMODataSourceDetailInfo> GetDataSourceDetailInfo() => this.Call<InfoDataEntity<RDMODataSourceDetailInfo>>(nameof(GetDataSourceDetailInfo), new { });

        public InfoDataEntity<DataSourceInfoEntity> GetDataSourceInfo() => this.Call<InfoDataEntity<DataSourceInfoEntity>>(nameof(GetDataSourceInfo), new { });

        /// <summary>
        /// The vaults of the account; the user name and password are those of the account when
        /// the service is asked without a token.
        /// </summary>
        public InfoDataEntity<RDMODataSourceInfo[]> GetDataSources(string loggedUserName, string loggedPassword) => this.Call<InfoDataEntity<RDMODataSourceInfo[]>>(nameof(GetDataSources), new { loggedUserName, loggedPassword });

        public InfoDataEntity<RDMODataSourceSettings> GetDataSourceSettingsAndConnectionsEx(byte[] version) => this.Call<InfoDataEntity<RDMODataSourceSettings>>(nameof(GetDataSourceSettingsAndConnectionsEx), new { version });

        /// <summary>
        /// The address where the file of the online drive is read (GET) and written (PUT).
        /// </summary>
        public InfoDataEntity<string> GetDriveConnectionsFileUrl(string fileName) => this.Call<InfoDataEntity<string>>(nameof(GetDriveConnectionsFileUrl), new { fileName });

        public InfoDataEntity<RDMODriveDataSourceInfo[]> GetDriveDataSources() => this.Call<InfoDataEntity<RDMODriveDataSourceInfo[]>>(nameof(GetDriveDataSources), new { });

        /// <summary>
        /// The private sub-type is sent as a string here, while GetPrivateAttachments sends its
        /// enum value, which Json.NET writes as a number by default.
        /// </summary>
        public InfoDataEntity<string> GetEmbeddedAttachment(string connectionID, string privateSubType) => this.Call<InfoDataEntity<string>>(nameof(GetEmbeddedAttachment), new { connectionID, privateSubType });

        public InfoDataEntity<GroupInfoEntity[]> GetGroupInfos() => this.Call<InfoDataEntity<GroupInfoEntity[]>>(nameof(GetGroupInfos), new { });

        /// <summary>
        /// Lists the groups for one user, named by that user's Guid.
        /// </summary>
        public InfoDataEntity<GroupInfoEntity[]> GetGroupInfosByUserInfoId(Guid userInfoId) => this.Call<InfoDataEntity<GroupInfoEntity[]>>(nameof(GetGroupInfosByUserInfoId), new { userInfoId });

        public InfoDataEntity<string[]> GetGroupNames() => this.Call<InfoDataEntity<string[]>>(nameof(GetGroupNames), new { });

        /// <summary>
        /// Guid arguments are written in their string form in the JSON.
        /// </summary>
        public InfoDataEntity<ConnectionHistoryEntity[]> GetHistory(Guid connectionID) => this.Call<InfoDataEntity<ConnectionHistoryEntity[]>>(nameof(GetHistory), new { connectionID });

        /// <summary>
        /// The history entry is picked by the entry's Guid and the history number, and its data
        /// comes back as one string.
        /// </summary>
        public InfoDataEntity<string> GetHistoryData(Guid connectionID, int historyID) => this.Call<InfoDataEntity<string>>(nameof(GetHistoryData), new { connectionID, historyID });

        public InfoDataEntity<ConnectionHistoryEntity[]> GetHistoryDeleted() => this.Call<InfoDataEntity<ConnectionHistoryEntity[]>>(nameof(GetHistoryDeleted), new { });

        /// <summary>
        /// The hubs that the account belongs to.
        /// </summary>
        public InfoDataEntity<PasswordHub[]> GetHubs() => this.Call<InfoDataEntity<PasswordHub[]>>(nameof(GetHubs), new { });

        /// <summary>
        /// The filter object is serialized whole, its null criteria included.
        /// </summary>
        public InfoDataEntity<LogEntriesEntity> GetLogEntries(LogFilterEntity logFilter) => this.Call<InfoDataEntity<LogEntriesEntity>>(nameof(GetLogEntries), new { logFilter });

        /// <summary>
        /// Name lists arrive as string arrays in Data.
        /// </summary>
        public InfoDataEntity<string[]> GetMachineNames() => this.Call<InfoDataEntity<string[]>>(nameof(GetMachineNames), new { });

        public InfoDataEntity<byte[]> GetMaxSessionVersion(Guid dataSourceID) => this.Call<InfoDataEntity<byte[]>>(nameof(GetMaxSessionVersion), new { dataSourceID });

        public InfoDataEntity<OpenedConnectionEntity[]> GetOpenedConnectionInfo(Guid connectionID) => this.Call<InfoDataEntity<OpenedConnectionEntity[]>>(nameof(GetOpenedConnectionInfo), new { connectionID });

        public InfoDataEntity<OpenedConnectionEntity[]> GetOpenedConnections() => this.Call<InfoDataEntity<OpenedConnectionEntity[]>>(nameof(GetOpenedConnections), new { });

        public InfoDataEntity<AttachmentItem[]> GetPrivateAttachments(string connectionID, PrivateAttachmentType privateSubType) => this.Call<InfoDataEntity<AttachmentItem[]>>(nameof(GetPrivateAttachments), new { connectionID, privateSubType });

        public InfoDataEntity<UserEntity> GetUser(Guid userId) => this.Call<InfoDataEntity<UserEntity>>(nameof(GetUser), new { userId });

        public InfoDataEntity<Guid[]> GetUserGroupInfos(Guid userInfoId) => this.Call<InfoDataEntity<Guid[]>>(nameof(GetUserGroupInfos), new { userInfoId });

        public InfoDataEntity<RDMOUserLicense[]> GetUserLicenses() => this.Call<InfoDataEntity<RDMOUserLicense[]>>(nameof(GetUserLicenses), new { });

        public InfoDataEntity<string[]> GetUserNames() => this.Call<InfoDataEntity<string[]>>(nameof(GetUserNames), new { });

        public InfoDataEntity<UserEntity[]> GetUsers() => this.Call<InfoDataEntity<UserEntity[]>>(nameof(GetUsers), new { });

        /// <summary>
        /// The boolean answer is in Data, as with the other InfoDataEntity calls.
        /// </summary>
        public InfoDataEntity<bool> IsMaximumUserReached() => this.Call<InfoDataEntity<bool>>(nameof(IsMaximumUserReached), new { });

        /// <summary>
        /// Tells the service that the signed-in session is still in use.
        /// </summary>
        public void KeepAlive()
        {
            // The answer is discarded, but failures still surface as WebException.
            this.Call<SaveInfoEntity>(nameof(KeepAlive), new { });
        }

        /// <summary>
        /// Signs in to the service with the bearer token of the credentials (and opens the vault
        /// of the parameters, when one is named). A token the service refuses gives an Error
        /// result, not an exception. The account's e-mail is taken from the answer when the
        /// credentials have none.
        /// </summary>
        public InfoDataEntity<RDMOLoginEntity> Login(RDMOLoginParameters parameters)
        {
            // Without a token nothing is sent, and an AccessDenied result holding an Error login
            // comes back.
            if (string.IsNullOrEmpty(this.DaldevelLoginCredentials?.BearerToken))
            {
                return new InfoDataEntity<RDMOLoginEntity>(SaveResult.AccessDenied, new RDMOLoginEntity { Result = RDMOLoginResult.Error }) { ErrorMessage = "No access token." };
            }

            InfoDataEntity<RDMOLoginEntity> result;
            try
            {
                // Sent without refresh, so a refused token is answered here rather than by the
                // refresh handler. The vault ID and machine name are null when no parameters are
                // given.
                result = this.Send<InfoDataEntity<RDMOLoginEntity>>(nameof(Login), new { dataSourceID = parameters?.DataSourceID, machineName = parameters?.MachineName }, false);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The message comes from the error body when it has one. Other HTTP failures still
                // throw.
                return new InfoDataEntity<RDMOLoginEntity>(SaveResult.AccessDenied, new RDMOLoginEntity { Result = RDMOLoginResult.Error }) { ErrorMessage = ReadError(ex) };
            }

            var login = result?.Data;
            // Only fills in a missing e-mail; an e-mail already held is never overwritten.
            if (login != null && string.IsNullOrEmpty(this.DaldevelLoginCredentials.Email))
            {
                this.DaldevelLoginCredentials.Email = login.Email;
            }

            return result;
        }

        /// <summary>
        /// The sign-in of the legacy method: the account signs in to the sign-in service in the
        /// browser of the context (unless the credentials already hold a token and no prompt is
        /// forced), then to the service.
        /// </summary>
        public InfoDataEntity<RDMOLoginEntity> Login(RDMOLoginParameters parameters, DaldevelAuthenticationContext authenticationContext, bool forcePrompt)
        {
            // Stored before any prompt, so that LogoutLucid later keeps this context.
            this.AuthenticationContext = authenticationContext;
            if (forcePrompt || string.IsNullOrEmpty(this.DaldevelLoginCredentials?.BearerToken))
            {
                // The context is told whether a prompt is forced before the sign-in runs.
                authenticationContext.ForcePrompt = forcePrompt;
                var credentials = new RemoteDesktopManager.Business.WebAuthentication.WebAuthentication(authenticationContext).Authenticate(this.DaldevelLoginCredentials?.Email, true);
                // No credentials means the user cancelled. The flag is set, null is returned, and
                // the current credentials stay as they were.
                if (credentials == null)
                {
                    this.UserCanceled = true;
                    return null;
                }

                // The new credentials replace the old ones before the service sign-in, which uses
                // their token.
                this.DaldevelLoginCredentials = credentials;
            }

            // When a token was already held and no prompt is forced, this goes straight to the
            // service sign-in.
            return this.Login(parameters);
        }

        /// <summary>
        /// Ends the session on the service; a service that can't be reached is only logged.
        /// </summary>
        public void Logout()
        {
            // Without a token there is nothing to end, so no request is made.
            if (string.IsNullOrEmpty(this.DaldevelLoginCredentials?.BearerToken))
            {
                return;
            }

            try
            {
                this.Send<SaveInfoEntity>(nameof(Logout), new { }, false);
            }
            catch (WebException ex)
            {
                // Only WebException is swallowed; other exceptions still reach the caller.
                RemoteDesktopManager.Managers.LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Forgets the account's tokens: the next call signs in again.
        /// </summary>
        public void LogoutLucid()
        {
            // The new credentials carry only the e-mail and the context, so any token is gone
            // while the next sign-in can still offer the e-mail.
            this.DaldevelLoginCredentials = new DaldevelLoginCredentials { Email = this.DaldevelLoginCredentials?.Email, AuthenticationContext = this.AuthenticationContext };
        }

        /// <summary>
        /// The backup's content comes back as bytes in Data.
        /// </summary>
        public InfoDataEntity<byte[]> RestoreBackupHistory(string dataSourceName, int id) => this.Call<InfoDataEntity<byte[]>>(nameof(RestoreBackupHistory), new { dataSourceName, id });

        public SaveInfoEntity SaveAttachment(AttachmentItem attachment) => this.Call<SaveInfoEntity>(nameof(SaveAttachment), new { attachment });

        /// <summary>
        /// The document bytes are sent as base64, and the two IDs name where they belong.
        /// </summary>
        public SaveInfoEntity SaveAttachmentDocument(string connectionID, string attachmentID, byte[] data) => this.Call<SaveInfoEntity>(nameof(SaveAttachmentDocument), new { connectionID, attachmentID, data });

        public InfoDataEntity<RDMOSaveBackupResult> SaveBackupHistory(RDMOSaveBackupInfo parameter, byte[] data) => this.Call<InfoDataEntity<RDMOSaveBackupResult>>(nameof(SaveBackupHistory), new { parameter, data });

        public InfoDataEntity<RDMOSaveBackupResult> SaveBackupHistoryNote(string dataSourceName, int historyId, string note) => this.Call<InfoDataEntity<RDMOSaveBackupResult>>(nameof(SaveBackupHistoryNote), new { dataSourceName, historyId, note });

        public SaveInfoEntity SaveConnection(ConnectionInfoEntity connection) => this.Call<SaveInfoEntity>(nameof(SaveConnection), new { connection });

        public SaveInfoEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride) => this.Call<SaveInfoEntity>(nameof(SaveConnectionOverride), new { connectionOverride });

        /// <summary>
        /// Saves several entries in one request instead of one SaveConnection call each.
        /// </summary>
        public SaveInfoEntity SaveConnections(ConnectionInfoEntity[] connectionInfos) => this.Call<SaveInfoEntity>(nameof(SaveConnections), new { connectionInfos });

        /// <summary>
        /// The settings object is sent whole, its null fields as nulls.
        /// </summary>
        public SaveInfoEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings) => this.Call<SaveInfoEntity>(nameof(SaveDataSourceSettings), new { dataSourceSettings });

        /// <summary>
        /// Sends the group's previous name alongside the group itself.
        /// </summary>
        public SaveInfoEntity SaveGroupInfo(string originalName, GroupInfoEntity groupInfo) => this.Call<SaveInfoEntity>(nameof(SaveGroupInfo), new { originalName, groupInfo });

        public SaveInfoEntity SaveUser(UserEntity user) => this.Call<SaveInfoEntity>(nameof(SaveUser), new { user });

        public SaveInfoEntity SaveUserLicense(RDMOUserLicense userLicense) => this.Call<SaveInfoEntity>(nameof(SaveUserLicense), new { userLicense });

        /// <summary>
        /// The settings travel as one XML string inside the JSON body.
        /// </summary>
        public SaveInfoEntity SaveUserSettings(string xml) => this.Call<SaveInfoEntity>(nameof(SaveUserSettings), new { xml });

        /// <summary>
        /// Sends an error report; no account is needed.
        /// </summary>
        public void SendErrorMessage(string companyName, string email, string message, string errorMessage, string productInfo)
        {
            // Uses Send without refresh, so a refusal throws at once. A token held is still
            // attached by SetRequestHeaders.
            this.Send<SaveInfoEntity>(nameof(SendErrorMessage), new { companyName, email, message, errorMessage, productInfo }, false);
        }

        /// <summary>
        /// Tells the service the name that the program of the account was registered to.
        /// </summary>
        public SaveInfoEntity SendRegistration(string name, string productName) => this.Call<SaveInfoEntity>(nameof(SendRegistration), new { name, productName });

        /// <summary>
        /// Sends a message to the support with its files; no account is needed, the key tells the
        /// service that the message comes from the program.
        /// </summary>
        public void SendSupportMessageWithAttachement(string key, string companyName, string email, string subject, string message, string messageDetail, string productInfo, RDMOEmailAttachment[] attachments)
        {
            // As with the error report, no refresh is tried, and the attachments are serialized
            // with the other fields.
            this.Send<SaveInfoEntity>(nameof(SendSupportMessageWithAttachement), new { key, companyName, email, subject, message, messageDetail, productInfo, attachments }, false);
        }

        public InfoDataEntity<RDMOSaveBackupResult> StarBackupHistory(string dataSourceName, int historyId, bool star) => this.Call<InfoDataEntity<RDMOSaveBackupResult>>(nameof(StarBackupHistory), new { dataSourceName, historyId, star });

        /// <summary>
        /// The cut-off date is converted to UTC on the way out.
        /// </summary>
        public DeleteInfoEntity TruncateHistory(DateTime date) => this.Call<DeleteInfoEntity>(nameof(TruncateHistory), new { date });

        public SaveInfoEntity UpdateLogEntry3(LogEntryEntity logEntry) => this.Call<SaveInfoEntity>(nameof(UpdateLogEntry3), new { logEntry });

        /// <summary>
        /// The end time is converted to UTC before sending, because of the shared settings.
        /// </summary>
        public SaveInfoEntity UpdateLogEntry4(Guid logEntryId, DateTime endDateTime, string closePrompt) => this.Call<SaveInfoEntity>(nameof(UpdateLogEntry4), new { logEntryId, endDateTime, closePrompt });

        /// <summary>
        /// Sets the headers of every request: the account's bearer token and JSON.
        /// </summary>
        protected virtual void SetRequestHeaders(HttpWebRequest webRequest)
        {
            // The Accept header and the user agent are set on every request, whether or not there
            // is a token.
            webRequest.Accept = "application/json";
            webRequest.UserAgent = "RemoteDesktopManager";
            var token = this.DaldevelLoginCredentials?.BearerToken;
            if (!string.IsNullOrEmpty(token))
            {
                // With no token, the Authorization header is left out entirely.
                webRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            }
        }

        /// <summary>
        /// Builds a message for a failed request: the Message of a JSON error body, else the HTTP
        /// status text, else the exception's own message.
        /// </summary>
        private static string ReadError(WebException ex)
        {
            if (ex.Response == null)
            {
                // No response means the request never got an answer, as with a timeout or a name
                // that does not resolve.
                return ex.Message;
            }

            try
            {
                using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    var text = reader.ReadToEnd();
                    // An empty body deserializes to null, so the status text is used instead.
                    return JsonConvert.DeserializeObject<ErrorResponse>(text)?.Message ?? (ex.Response as HttpWebResponse)?.StatusDescription;
                }
            }
            catch (Exception)
            {
                // A body that is not JSON, or that can't be read, lands here.
                return (ex.Response as HttpWebResponse)?.StatusDescription ?? ex.Message;
            }
        }

        /// <summary>
        /// A call made with the account: a refused token asks for new credentials once.
        /// </summary>
        private T Call<T>(string method, object arguments) where T : BaseResultEntity
        {
            return this.Send<T>(method, arguments, true);
        }

        /// <summary>
        /// Sends once. Only for a 401 refusal, when refreshing is allowed and a handler is
        /// attached, it asks for new credentials and tries exactly once more; any other failure, or
        /// a second refusal, reaches the caller.
        /// </summary>
        private T Send<T>(string method, object arguments, bool refreshOnUnauthorized) where T : BaseResultEntity
        {
            try
            {
                return this.SendOnce<T>(method, arguments);
            }
            catch (WebException ex) when (refreshOnUnauthorized && this.OnRefreshToken != null && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The token from before the refresh shows whether the handler really got a new
                // one.
                var before = this.DaldevelLoginCredentials?.BearerToken;
                this.OnRefreshToken.Invoke();
                // An unchanged or empty token means a retry would be refused again, so the
                // original exception is rethrown with its stack.
                if (string.IsNullOrEmpty(this.DaldevelLoginCredentials?.BearerToken) || this.DaldevelLoginCredentials.BearerToken == before)
                {
                    throw;
                }

                // The retry is not guarded, so a second 401 propagates as a WebException.
                return this.SendOnce<T>(method, arguments);
            }
        }

        private T SendOnce<T>(string method, object arguments) where T : BaseResultEntity
        {
            // Each call makes a new request object, and nothing besides the credentials is kept
            // between calls.
            var request = (HttpWebRequest)WebRequest.Create(this.BaseAddress + method);
            request.Method = "POST";
            request.ContentType = "application/json";
            // After sixty seconds the request gives up with a WebException.
            request.Timeout = 60000;
            this.SetRequestHeaders(request);

            // Null arguments become an empty JSON object, and the length is set from the encoded
            // bytes before the body is written.
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(arguments ?? new { }, jsonSettings));
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            // GetResponse throws WebException for error statuses, which Send and Login inspect for
            // 401.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                // An empty or blank body returns null, so callers must allow for a null result.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                // Property names must match those of the result type; unknown JSON properties are
                // ignored by default.
                return JsonConvert.DeserializeObject<T>(text, jsonSettings);
            }
        }
    }
}
