/*
 * Wraps a cloud web-service client so that callers get remote results with login, retry and
 * go-offline handling built in. The WebClient property logs in through the owning data source or
 * cloud object whenever there is no bearer token. Almost every public method passes a lambda that
 * calls WebClient to ExecuteAction, which checks cancellation, times the call and, on
 * access-denied results, "Not Found" results or exceptions, logs out through DoLogout and tries
 * again through RetryAction. Login builds the underlying client with PrepareLogin, then tries an
 * application password, then a stored refresh token, then interactive authentication, and
 * registers a local callback that renews the bearer token. IsLogged and the client's UserCanceled
 * flag are the shared state that steers these paths.
 */
using Daldevel.Cloud.ApiWrapper;
using Daldevel.Hub.Interoperability;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    public sealed partial class RDMOWebApiClient : IRDMOClient
    {
        #region Properties

        /// <summary>
        /// Backing client. It stays null until PrepareLogin builds one or the WebClient setter
        /// assigns one, and ResetWebClient sets it back to null. Members that read this field
        /// directly skip the lazy login in the WebClient getter.
        /// </summary>
        private CloudWebClient webClient { get; set; }

        /// <summary>
        /// Returns the same instance as the field, but without going through the WebClient getter,
        /// so reading it never triggers a login. The send-message methods call PrepareLogin first
        /// so that it is not null.
        /// </summary>
        private CloudWebClient AnonymousWebClient => this.webClient;

        public string Email
        {
            // Goes through the WebClient property, so reading Email when there is no bearer token
            // starts a login and can throw the cancel or go-offline exceptions.
            get { return WebClient?.DaldevelLoginCredentials?.Email; }
        }

        /// <summary>
        /// Recorded at the very start of the public Login, before any authentication step, so it
        /// holds the requested ID even when the login fails.
        /// </summary>
        public string LastDataSourceID { get; set; }

        public CloudWebClient WebClient
        {
            // The existing bearer token is checked first. Only when it is missing or blank does
            // the getter log in through the owner and then read the field again.
            get
            {
                // Skip login if we already have a valid bearer token
                if (this.webClient != null && !string.IsNullOrWhiteSpace(this.webClient.DaldevelLoginCredentials.BearerToken))
                {
                    return this.webClient;
                }

                try
                {
                    // Calls the private Login, which defers to DataSource.Login, or to Cloud.Login
                    // when there is no data source. Cancellation is checked before the field is
                    // read again.
                    this.Login();

                    if (UserCanceled)
                    {
                        // A data source that is switching to online mode gets GoOfflineException
                        // instead of a plain cancel, so the caller can stay offline rather than
                        // abort.
                        if (DataSource != null && DataSource.IsGoingOnline)
                        {
                            throw new GoOfflineException();
                        }
                        else
                        {
                            throw new UserCancelConnectionException();
                        }
                    }
                    else if (this.webClient != null)
                    {
                        return this.webClient;
                    }
                }
                catch (Exception ex)
                {
                    // Every exception from the login path, including the two thrown just above, is
                    // logged at debug level and rethrown unchanged.
                    LogManager.LogDebug(ex);
                    throw;
                }

                // Reached when the owner's login was not cancelled but the field is still null
                // afterwards, which is reported the same way as a cancel.
                LogManager.LogDebug("Unable to login on the cloud", DebugLevel.Warning);
                throw new UserCancelConnectionException();
            }
            set
            {
                this.webClient = value;
            }
        }

        public bool UserCanceled
        {
            // The flag lives on the client object. With no client, it reads as false and writes
            // are dropped, so ResetWebClient also clears any cancelled state.
            get => this.webClient?.UserCanceled ?? false;
            set
            {
                if (this.webClient != null)
                {
                    this.webClient.UserCanceled = value;
                }
            }
        }

        public RDMOConnectionDataSource DataSource { get; set; }

        public ICloudDataSource Cloud { get; private set; }
        
        /// <summary>
        /// Set by the login paths and cleared by ResetLoginInfo. ExecuteAction reads it to decide
        /// whether an AccessDenied or "Not Found" result earns a retry.
        /// </summary>
        public bool IsLogged { get; set; }

        /// <summary>
        /// Pre-filled into the authentication dialog by both Login and LegacyLogin.
        /// </summary>
        public string InitialUserName { get; set; }

        public string BearerToken
        {
            // Like Email, reading this can trigger a login through the WebClient getter.
            get { return WebClient?.DaldevelLoginCredentials?.BearerToken; }
        }

        public string RefreshToken
        {
            get { return WebClient?.DaldevelLoginCredentials?.RefreshToken; }
        }

        #endregion

        /// <summary>
        /// A client built this way has DataSource set and Cloud null. The methods guarded by
        /// DataSource == null then return placeholders without calling the service.
        /// </summary>
        public RDMOWebApiClient(RDMOConnectionDataSource dataSource)
        {
            this.DataSource = dataSource;
        }

        /// <summary>
        /// A client built this way has Cloud set and DataSource null, so the guarded account,
        /// backup, installer and license methods do call the service.
        /// </summary>
        public RDMOWebApiClient(ICloudDataSource cloud)
        {
            this.Cloud = cloud;
        }

        #region Public Methodsd

        /// <summary>
        /// The service is called only when DataSource is null. isDataSourceRelated false means that
        /// a WebException other than 401 is retried at once, with no logging and no go-offline
        /// exception. Otherwise the method answers SaveResult.Unknown without any network call.
        /// </summary>
        public BaseResultEntity AddCustomInstaller(RDMOCustomInstaller customInstaller, byte[] data)
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.AddCustomInstaller(customInstaller, data);
                }, false);
            }
            
            return new SaveInfoEntity(SaveResult.Unknown);
        }

        public BaseResultEntity AddLogEntry(LogEntryEntity logEntry)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.AddLogEntry(logEntry);
            });
        }

        /// <summary>
        /// The Data of the result is returned, so the caller sees the license result rather than
        /// the wrapper entity.
        /// </summary>
        public RDMOApplyLicenseResult ApplyLicense(string serial)
        {
            return ExecuteAction(() =>
                        {
                            return this.WebClient.ApplyLicense(serial);
                        }).Data;
        }

        public InfoDataEntity<RDMOLoginEntity> ChangeDataSource(string datasourceID)
        {
             // Uses the field directly. No lazy login, retry or logging applies here, and the
             // client must already have been created by PrepareLogin.
             return this.webClient.ChangeDataSource(datasourceID);
        }

        public BaseResultEntity ChangeSecurityProvider(ConnectionInfoEntity[] connectionInfos, DataSourceSettingsEntity dataSourceSettings)
        {
            // Runs through ExecuteAction with the default data-source-related flag. A 503
            // therefore becomes TryGoOfflineException, while other failures are retried once after
            // a logout.
            return ExecuteAction(() =>
            {
                return this.WebClient.ChangeSecurityProvider(connectionInfos, dataSourceSettings);
            });
        }

        public BaseResultEntity DeleteAttachment(AttachmentItem attachment)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.DeleteAttachment(attachment);
            });
        }

        public BaseResultEntity DeleteBackup(string dataSourceName)
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.DeleteBackup(dataSourceName);
                }, false);
            }
            
            // With a data source attached, an empty DeleteInfoEntity is returned and nothing is
            // deleted on the service.
            return new DeleteInfoEntity();
        }

        public BaseResultEntity DeleteBackupHistory(string dataSourceName, int historyId)
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.DeleteBackupHistory(dataSourceName, historyId);
                }, false);
            }
            
            return new DeleteInfoEntity();
        }

        public bool DeleteConnection(Connection connection)
        {
            // Answers true only when the result is Success. A null result, such as after a cancel,
            // or any other SaveResult gives false.
            if (this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteConnection(connection.ID.ToString());
            })?.Result == SaveResult.Success)
            {
                return true;
            }
            return false;
        }

        public BaseResultEntity DeleteCustomInstaller(string customInstallerID)
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.DeleteCustomInstaller(customInstallerID);
                }, false);
            }
            
            return new DeleteInfoEntity();
        }

        public BaseResultEntity DeleteGroupInfo(Guid securityGroupId)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.DeleteGroupInfo(securityGroupId);
            });
        }

        public void DeleteHistory(Guid? connectionID, int? historyID, DateTime? date)
        {
            // The result is discarded, so only exceptions from ExecuteAction reach the caller.
            this.ExecuteAction(() =>
            {
                return this.WebClient.DeleteHistory(connectionID, historyID, date);
            });
        }

        public BaseResultEntity DeleteUserInfo(Guid id)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.DeleteUserInfo(id);
            });
        }

        public void ForceTokenRefresh()
        {
            // Goes through the WebClient property, so with no bearer token a full login runs
            // before the refresh is forced.
            WebClient.ForceRefreshBearerToken();
        }

        public AccountInfoEntity GetAccountInfo()
        {
            if (this.DataSource == null)
            {               
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetAccountInfo();
                }, false).Data;
            }

            // With a data source attached, account info is not requested and null is returned.
            return null;
        }

        public byte[] GetAttachmentDocument(string connectionID, string attachmentID)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetAttachmentDocument(connectionID, attachmentID);
            }).Data;
        }

        public AttachmentItem[] GetAttachments(string connectionID)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetAttachments(connectionID);
            }).Data;
        }

        public string[] GetBackupDataSources()
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetBackupDataSources();
                }, false).Data;
            }
            
            return null;
        }

        public RDMOBackupHistory[] GetBackupHistory(string dataSourceName)
        {
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetBackupHistory(dataSourceName);
                }, false).Data;
            }
            
            return null;
        }

        public CacheValues GetConnectionCacheIDAndVersion()
        {
            return ExecuteAction(() =>
            {
                // Takes the ID from the global ConnectionManager's data source, which must be an
                // RDMOConnectionDataSource for the cast to succeed, rather than from this
                // instance's DataSource.
                return this.WebClient.GetConnectionCacheIDAndVersion(((RDMOConnectionDataSource)ConnectionManager.DataSource).DataSourceID);
            }).Data;
        }

        public string GetConnectionOverridesHash()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetConnectionOverridesHash();
            }).Data;
        }

        public ConnectionInfosEntity GetConnectionsEx(byte[] version)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetConnectionsEx(version);
            }).Data;
        }

        public string GetCustomInstallerExeFileUrl(string customInstallerID)
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetCustomInstallerExeFileUrl(customInstallerID);
                }, false).Data;
            }
            
            return null;
        }

        public string GetCustomInstallerMsiFileUrl(string customInstallerID)
        {
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetCustomInstallerMsiFileUrl(customInstallerID);
                }, false).Data;
            }
            
            return null;
        }

        public RDMOCustomInstaller[] GetCustomInstallers()
        {
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetCustomInstallers();
                }, false).Data;
            }
            
            return null;
        }

        public RDMOCustomInstallerTemplate[] GetCustomInstallerTemplates()
        {
            if (this.DataSource == null)
            {                
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetCustomInstallerTemplates();
                }, false).Data;
            }
            
            return null;
        }

        public RDMODataSourceDetailInfo GetDataSourceDetailInfo()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetDataSourceDetailInfo();
            }).Data;
        }

        public DataSourceInfoEntity GetDataSourceInfo()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetDataSourceInfo();
            }).Data;
        }

        public RDMODataSourceInfo[] GetDataSources(string loggedUserName, string loggedPassword)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetDataSources(loggedUserName, loggedPassword);
            }, false).Data;
        }

        public RDMODataSourceSettings GetDataSourceSettingsAndConnectionsEx(byte[] version)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetDataSourceSettingsAndConnectionsEx(version);
            }).Data;
        }

        public string GetDriveConnectionsFileUrl(string fileName)
        {
            if (this.DataSource == null)
            {
                // Unlike most guarded methods, this one keeps isDataSourceRelated at its default
                // of true. A 503 here can therefore raise TryGoOfflineException instead of being
                // retried quietly.
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetDriveConnectionsFileUrl(fileName);
                }).Data;
            }
            
            return null;
        }

        public RDMODriveDataSourceInfo[] GetDriveDataSources()
        {
            // Both branches make the same call. The only difference is the isDataSourceRelated
            // flag, which is false when no data source is attached and changes the error handling
            // described in ExecuteAction.
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetDriveDataSources();
                }, false).Data;
            }
            
            return ExecuteAction(() =>
            {
                return this.WebClient.GetDriveDataSources();
            }).Data;
        }

        public string GetEmbeddedAttachment(string connectionID, string privateSubType)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetEmbeddedAttachment(connectionID, privateSubType);
            }).Data;
        }

        public GroupInfoEntity[] GetGroupInfos()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetGroupInfos();
            }).Data;
        }

        public GroupInfoEntity[] GetGroupInfosByUserInfoId(Guid userInfoId)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetGroupInfosByUserInfoId(userInfoId);
            }).Data;
        }

        public string[] GetGroupNames()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetGroupNames();
            }).Data;
        }

        public ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetHistory(connectionID);
            }).Data;
        }

        public string GetHistoryData(Guid connectionID, int historyID)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetHistoryData(connectionID, historyID);
            }).Data;
        }

        public ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetHistoryDeleted();
            }).Data;
        }

        public LogEntriesEntity GetLogEntries(LogFilterEntity logFilter)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetLogEntries(logFilter);
            }).Data;
        }

        public string[] GetMachineNames()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetMachineNames();
            }).Data;
        }

        public byte[] GetMaxSessionVersion()
        {
            return ExecuteAction(() =>
            {
                // The data source ID comes from the global DataSourceManager, not from this
                // instance.
                return this.WebClient.GetMaxSessionVersion(DataSourceManager.DataSourceID);
            }).Data;
        }

        public DataTable GetOpenedConnectionInfo(Guid connectionID)
        {
            // The returned list is turned into a DataTable after ExecuteAction, so callers get a
            // tabular view of the service's list.
            return ExecuteAction(() =>
            {
                return this.WebClient.GetOpenedConnectionInfo(connectionID);
            }).Data.ConvertListToDataTable();
        }

        public DataTable GetOpenedConnections()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetOpenedConnections();
            }).Data.ConvertListToDataTable();
        }

        public AttachmentItem[] GetPrivateAttachments(string connectionID, PrivateAttachmentType privateSubType)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetPrivateAttachments(connectionID, privateSubType);
            }).Data;
        }

        public UserEntity GetUser(Guid userId)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetUser(userId);
            }).Data;
        }

        public Guid[] GetUserGroupInfos(Guid userInfoId)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetUserGroupInfos(userInfoId);
            }).Data;
        }

        public RDMOUserLicense[] GetUserLicenses()
        {
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.GetUserLicenses();
                }, false).Data;
            }
            
            return null;
        }

        public string[] GetUserNames()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetUserNames();
            }).Data;
        }

        public UserEntity[] GetUsers()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.GetUsers();
            }).Data;
        }

        public bool IsMaximumUserReached()
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.IsMaximumUserReached();
            }).Data;
        }

        public void KeepAlive()
        {
            // The lambda returns null, so ExecuteAction returns right after the call, and only
            // exceptions change the outcome. Debug log mode makes a data-source-related
            // WebException log at debug level instead of going through LogSilentError.
            this.ExecuteAction<InfoDataEntity<bool>>(() =>
            {
                this.WebClient.KeepAlive();
                return null;
            }, logMode: ExecuteActionLogMode.Debug);
        }

        public RDMOLoginEntity Login(string username, string datasourceID, bool forcePromptLucid, string source, string applicationPassword = "")
        {
            // Order of attempts: prepare the client, use the legacy dialog if configured, then an
            // application password, then a stored refresh token, then interactive authentication.
            // Each later step runs only when the earlier one did not return.
            LastDataSourceID = datasourceID;

            PrepareLogin();

            // LEGACY CODE
            if (OptionManager.Options.UseLegacyLoginMethod)
            {
                return LegacyLogin(datasourceID, forcePromptLucid, source);
            }

            // Captured by RefreshLoginToken. It becomes true only after DoApplicationLogin
            // succeeds, and it then makes token renewal request a new application-password token
            // instead of using a refresh token.
            bool usingApplicationPassword = false;

            RDMOLoginParameters parameters = new RDMOLoginParameters();
            parameters.DataSourceID = datasourceID;

            // Authentication portion
            DaldevelAuthenticationContext authContext = CloudManager.CreateAuthenticationContext();
            // forcePromptLucid both forces the prompt here and, further down, skips the stored
            // refresh token.
            authContext.ForcePrompt = forcePromptLucid;
            if (authContext.Browser is IAuthenticationDialog iauthDialog)
            {
                iauthDialog.UserName = InitialUserName;
                iauthDialog.Source = source;
            }

            // webAuth and parameters are shared by DoApplicationLogin and RefreshLoginToken
            // through closure, so they keep using this call's context after Login returns.
            WebAuthentication webAuth = new WebAuthentication(authContext);
            RDMOLoginEntity loginInfo = null;

            try
            {
                // By passing the lucid login dialog and log directly in RDM_Application account
                if (source == UIResources.lblApplication && !string.IsNullOrWhiteSpace(OptionManager.Options.DaldevelAccountUsername))
                {
                    if (source == UIResources.lblApplication)
                    {
                        // This overwrites the username and applicationPassword parameters.
                        // RefreshLoginToken reads these same variables, so later renewals use the
                        // stored account credentials rather than the ones passed in.
                        username = OptionManager.Options.DaldevelAccountUsername;
                        applicationPassword = OptionManager.Options.DaldevelAccountApplicationPassword;
                    }

                    // Without a stored application password, the method falls through to the
                    // refresh-token and interactive steps.
                    if (!string.IsNullOrWhiteSpace(applicationPassword))
                    {
                        return DoApplicationLogin(username, applicationPassword);
                    }
                }
                else if (source.StartsWith(BusinessResources.DataSourceType_DOD) && !string.IsNullOrWhiteSpace(applicationPassword))
                {
                    // For sources whose label starts with the DataSourceType_DOD resource, a
                    // non-blank supplied password logs in directly with no dialog.
                    return DoApplicationLogin(username, applicationPassword);
                }
            }
            catch (Exception ex)
            {
                // A failure in the application-password step is only logged. Login then continues
                // with the refresh-token and interactive steps instead of failing.
                LogManager.LogDebug(ex);
            }

            // A refresh token remembered for this user name lets the login skip the dialog, unless
            // a prompt is forced.
            var refreshToken = OptionManager.Options.GetLucidRefreshToken(username);
            if (!forcePromptLucid && !string.IsNullOrEmpty(refreshToken))
            {
                try
                {
                    var tokens = webAuth.RefreshToken(refreshToken);
                    if (!string.IsNullOrEmpty(tokens.refreshToken) && !string.IsNullOrEmpty(tokens.accessToken))
                    {
                        // remove and add to make it on top
                        OptionManager.Options.AddLucidRefreshToken(username, tokens.refreshToken);

                        // The new tokens are stored on the credentials before the service login so
                        // that its request carries the fresh bearer token.
                        this.webClient.DaldevelLoginCredentials.BearerToken = tokens.accessToken;
                        this.webClient.DaldevelLoginCredentials.RefreshToken = tokens.refreshToken;

                        var info = this.webClient.Login(parameters);
                        loginInfo = info?.Data;
                        // Unknown counts as success here and in every other login path. A
                        // different result falls through to interactive authentication, and the
                        // stored token is kept.
                        if (loginInfo != null && (loginInfo.Result == RDMOLoginResult.Success || loginInfo.Result == RDMOLoginResult.Unknown))
                        {
                            IsLogged = true;
                            // Removing the handler before adding it keeps this call's
                            // RefreshLoginToken registered at most once, even if several branches
                            // register it.
                            this.webClient.OnRefreshToken -= RefreshLoginToken;
                            this.webClient.OnRefreshToken += RefreshLoginToken;
                            return loginInfo;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);

                    if (!RDMOManager.DisableGoOfflineFromLucidLogin)
                    {
                        // When the refresh attempt throws, the remembered token is dropped, unless
                        // the go-offline fallback is disabled, so the next login goes straight to
                        // the dialog.
                        OptionManager.Options.RemoveLucidRefreshToken(username);
                    }
                }
            }

            try
            {
                // A null result from Authenticate marks the client as cancelled, which leaves
                // loginInfo null and ends in ResetLoginInfo below.
                var login = webAuth.Authenticate(username, true);
                if (login != null)
                {
                    // The whole credentials object is replaced by the authenticated one, rather
                    // than only its tokens.
                    this.webClient.DaldevelLoginCredentials = login;
                    this.webClient.OnRefreshToken -= RefreshLoginToken;
                    this.webClient.OnRefreshToken += RefreshLoginToken;

                    // A client built from a data source (no Cloud) signs in to the service.
                    if (this.Cloud != null && !this.Cloud.RequiresCloudAuthentication)
                    {
                        // For a Cloud that does not require cloud authentication, the method stops
                        // once the token is obtained. It marks the client as logged in and returns
                        // null, with no service login.
                        IsLogged = true;
                        return null;
                    }
                    else
                    {
                        var info = this.webClient.Login(parameters);
                        loginInfo = info?.Data;
                    }
                }
                else
                {
                    UserCanceled = true;
                }
            }
            catch (Exception ex)
            {
                // The remembered token is removed under the email of the current credentials,
                // which may already be the ones set by Authenticate above.
                OptionManager.Options.RemoveLucidRefreshToken(webClient.DaldevelLoginCredentials?.Email);
                LogManager.LogSilentError(ex);
                if (!RDMOManager.DisableGoOfflineFromLucidLogin)
                {
                    // By default an authentication failure becomes TryGoOfflineException. When
                    // that fallback is disabled, the caller instead gets an Error entity with
                    // IsLogged false.
                    throw new TryGoOfflineException(ex.Message);
                }
                return this.ResetLoginInfo(); // Lucid already shows an error message, no need to show another one to the user
            }

            if (loginInfo == null)
            {
                return this.ResetLoginInfo();
            }
            else
            {
                // Results other than Success or Unknown are still returned to the caller, but with
                // IsLogged false.
                IsLogged = loginInfo.Result == RDMOLoginResult.Success || loginInfo.Result == RDMOLoginResult.Unknown;
                return loginInfo;
            }

            // Exchanges the user name and password for a token, puts it on the credentials and
            // calls the service login. The renewal handler is registered even when the login
            // fails. A null or failing result gives ResetLoginInfo's Error entity, while success
            // sets usingApplicationPassword.
            RDMOLoginEntity DoApplicationLogin(string userName, string password)
            {
                string token = webAuth.ApplicationPasswordToken(userName, password);
                this.webClient.DaldevelLoginCredentials.BearerToken = token;
                var info = this.webClient.Login(parameters);

                loginInfo = info?.Data;
                this.IsLogged = loginInfo?.Result == RDMOLoginResult.Success || loginInfo?.Result == RDMOLoginResult.Unknown;

                this.webClient.OnRefreshToken -= RefreshLoginToken;
                this.webClient.OnRefreshToken += RefreshLoginToken;

                if (!this.IsLogged)
                {
                    return this.ResetLoginInfo(); // It is up to the application to show the message                
                }

                usingApplicationPassword = true;
                return loginInfo;
            }

            // Called through the client's OnRefreshToken event to renew the bearer token in place.
            // It returns an empty string on every path, so the client has to read the new token
            // from its credentials.
            string RefreshLoginToken()
            {
                // we are trying to refresh an access token with a refresh token
                if (usingApplicationPassword)
                {
                    // A blank token leaves the old bearer token untouched.
                    var token = webAuth.ApplicationPasswordToken(username, applicationPassword);
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        this.webClient.DaldevelLoginCredentials.BearerToken = token;
                    }
                }
                else
                {
                    // Reads the remembered refresh token through LucidManager, not the
                    // OptionManager store used earlier in Login. If none is found, nothing is
                    // changed.
                    string lastRefreshToken = LucidManager.GetRefreshToken(username);
                    if (string.IsNullOrEmpty(lastRefreshToken))
                    {
                        return string.Empty;
                    }

                    // Builds a new WebAuthentication from the client's own context, so the renewal
                    // does not depend on this Login call's context.
                    var tokens = new WebAuthentication(this.webClient.AuthenticationContext).RefreshToken(lastRefreshToken);
                    if (!string.IsNullOrWhiteSpace(tokens.refreshToken))
                    {
                        this.webClient.DaldevelLoginCredentials.BearerToken = tokens.accessToken;
                        this.webClient.DaldevelLoginCredentials.RefreshToken = tokens.refreshToken;
                        // Remove-then-add leaves a single, newest entry for the user. The update
                        // happens only when a non-blank refresh token came back.
                        LucidManager.RemoveRefreshToken(username);
                        LucidManager.AddRefreshToken(username, this.webClient.DaldevelLoginCredentials.RefreshToken);
                    }
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Starts the service login on a background task while the authentication window runs
        /// modally on the calling thread. ShowDialog blocks until the window closes, and Result
        /// then blocks until the task finishes. Task exceptions are captured in the local variable
        /// and added to the window's diagnostics instead of being thrown.
        /// </summary>
        private RDMOLoginEntity LegacyLogin(string datasourceID, bool forcePromptLucid, string source)
        {
            RDMOLoginParameters parameters = new RDMOLoginParameters();
            parameters.DataSourceID = datasourceID;

            var authContext = CloudManager.CreateAuthenticationContext();
            // The window exists only when the browser is a LucidDecorator. Otherwise no dialog is
            // shown, and Result simply waits for the task.
            var frmRdmoLucidLogin = (authContext.Browser as LucidDecorator)?.AuthenticationWindow;

            Exception exception = null;

            CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();
            var loginTask = new Task<InfoDataEntity<RDMOLoginEntity>>(() =>
            {
                try
                {
                    return this.webClient.Login(parameters, authContext, forcePromptLucid);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    frmRdmoLucidLogin?.AddDiagnostic($"Application Logs: ({ex.Message})");
                    return null;
                }
            }, taskCancellationTokenSource.Token);
            loginTask.Start();

            if (frmRdmoLucidLogin != null)
            {
                frmRdmoLucidLogin.UserName = InitialUserName;
                frmRdmoLucidLogin.Source = source;
            }
            frmRdmoLucidLogin?.ShowDialog();

            // A null task result or null Data both lead to ResetLoginInfo. The captured exception
            // is logged silently first.
            var loginInfo = loginTask.Result?.Data;
            if (loginInfo == null)
            {
                if (exception != null)
                {
                    LogManager.LogSilentError(exception);
                }
                return this.ResetLoginInfo(); // Lucid already shows an error message, no need to show another one to the user
            }
            else
            {
                IsLogged = loginInfo.Result == RDMOLoginResult.Success || loginInfo.Result == RDMOLoginResult.Unknown;
                return loginInfo;
            }
        }

        public void Logout()
        {
            // Logs out of the service and then of the interactive authentication session. DoLogout
            // always runs afterwards, even when there is no client.
            if (this.webClient != null)
            {
                this.webClient.Logout();
                this.webClient.LogoutLucid();
            }
            else
            {
                LogManager.LogDebug("RDMOWebApiClient.Logout client is null", DebugLevel.Warning);
            }

            this.DoLogout();
        }

        public void PersistHeader(RDMOLoginEntity rdmoLoginInfo)
        {
        }

        public void PrepareLogin()
        {
            // The client is created only once. The base address is the Cloud's server, else the
            // server of a data source that is not logged in, else the configured RDMOUrl, each
            // followed by ApiRoute. For example, a server value S gives S + "/api/". UserCanceled
            // is cleared on every call, even when the client already existed.
            ThreadManager.Invoke(() =>
            {
                if (this.webClient == null)
                {
                    if (this.Cloud != null)
                    {
                        this.webClient = new CustomCloudWebClient(this.Cloud.Server + ApiRoute, CloudManager.CreateAuthenticationContext());
                    }
                    else if (this.DataSource != null && !DataSource.IsLogged)
                    {
                        this.webClient = new CustomCloudWebClient(this.DataSource.Server + ApiRoute, CloudManager.CreateAuthenticationContext());
                    }
                    else
                    {
                        this.webClient = new CustomCloudWebClient(OptionManager.Options.RDMOUrl + ApiRoute, CloudManager.CreateAuthenticationContext());
                    }
                }
                UserCanceled = false;
            });
        }

        public void ResetWebClient()
        {
            // The next PrepareLogin builds a fresh client with new credentials. Until then,
            // UserCanceled reads false and WebClient will try to log in.
            this.webClient = null;
        }

        public byte[] RestoreBackupHistory(string dataSourceName, int id)
        {
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.RestoreBackupHistory(dataSourceName, id);
                }, false).Data;
            }
            
            return null;
        }

        public BaseResultEntity SaveAttachment(AttachmentItem attachment)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveAttachment(attachment);
            });
        }

        public BaseResultEntity SaveAttachmentDocument(string connectionID, string attachmentID, byte[] data)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveAttachmentDocument(connectionID, attachmentID, data);
            });
        }

        public RDMOSaveBackupResult SaveBackupHistory(RDMOSaveBackupInfo parameter, byte[] data)
        {
            if (this.DataSource == null)
            {               
                return ExecuteAction(() =>
                {
                    return this.WebClient.SaveBackupHistory(parameter, data);
                }, false).Data;
            }
            
            return RDMOSaveBackupResult.Unknown;
        }

        public RDMOSaveBackupResult SaveBackupHistoryNote(string dataSourceName, int historyId, string note)
        {
            if (this.DataSource == null)
            {               
                return ExecuteAction(() =>
                {
                    return this.WebClient.SaveBackupHistoryNote(dataSourceName, historyId, note);
                }, false).Data;
            }
            
            return RDMOSaveBackupResult.Unknown;
        }

        public BaseResultEntity SaveConnection(ConnectionInfoEntity connection)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveConnection(connection);
            });
        }

        public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveConnectionOverride(connectionOverride);
            });
        }

        public BaseResultEntity SaveConnections(ConnectionInfoEntity[] connectionInfos)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveConnections(connectionInfos);
            });
        }

        public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveDataSourceSettings(dataSourceSettings);
            });
        }

        public BaseResultEntity SaveGroupInfo(string originalName, GroupInfoEntity groupInfo)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveGroupInfo(originalName, groupInfo);
            });
        }

        public BaseResultEntity SaveUser(UserEntity user)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveUser(user);
            });
        }

        public BaseResultEntity SaveUserLicense(RDMOUserLicense userLicense)
        {
            if (this.DataSource == null)
            {
                return ExecuteAction(() =>
                {
                    return this.WebClient.SaveUserLicense(userLicense);
                });
            }
            
            return new SaveInfoEntity(SaveResult.Unknown);
        }

        public BaseResultEntity SaveUserSettings(string xml)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.SaveUserSettings(xml);
            });
        }

        public void SendErrorMessage(string companyName, string email, string message, string errorMessage, string productInfo)
        {
            if (this.DataSource == null)
            {                
                // PrepareLogin makes sure a client exists but does not log in, so the message is
                // sent without authentication. With a data source attached, nothing is sent.
                PrepareLogin();
                this.AnonymousWebClient.SendErrorMessage(companyName, email, message, errorMessage, productInfo);
            }
        }

        public void SendSupportMessage(string companyName, string email, string subject, string message, string messageDetail, string productInfo, List<RDMOEmailAttachment> attachments = null)
        {
            if (this.DataSource == null)
            {                
                PrepareLogin();
                // A fresh key from GetKey goes with each support message. A null attachment list
                // is passed on as null.
                this.AnonymousWebClient.SendSupportMessageWithAttachement(GetKey(), companyName, email, subject, message, messageDetail, productInfo, attachments?.ToArray());
            }
        }

        public RDMOSaveBackupResult StarBackupHistory(string dataSourceName, int historyId, bool star)
        {
            if (this.DataSource == null)
            {               
                return ExecuteAction(() =>
                {
                    return this.WebClient.StarBackupHistory(dataSourceName, historyId, star);
                }, false).Data;
            }
            
            return RDMOSaveBackupResult.Unknown;
        }

        public void TruncateHistory(DateTime date)
        {
            this.ExecuteAction(() =>
            {
                return this.WebClient.TruncateHistory(date);
            });
        }

        public BaseResultEntity UpdateLogEntry3(LogEntryEntity logEntry)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.UpdateLogEntry3(logEntry);
            });
        }

        public BaseResultEntity UpdateLogEntry4(Guid logEntryId, DateTime endDateTime, string closePrompt)
        {
            return ExecuteAction(() =>
            {
                return this.WebClient.UpdateLogEntry4(logEntryId, endDateTime, closePrompt);
            });
        }

        public void UpdateTokens(LucidTokens tokens)
        {
            // Goes through the WebClient property, so a login can run before the tokens are
            // overwritten when no bearer token is set.
            this.WebClient.DaldevelLoginCredentials.BearerToken = tokens.AccessToken;
            this.WebClient.DaldevelLoginCredentials.RefreshToken = tokens.RefreshToken;
        }

        #endregion Public Methodsd

        #region Private Methods

        /// <summary>
        /// A client that, for each request, applies the proxy settings after the base class has set
        /// its headers.
        /// </summary>
        private class CustomCloudWebClient : CloudWebClient
        {
            public CustomCloudWebClient(string baseAddress, DaldevelAuthenticationContext authenticationContext) : base(baseAddress, authenticationContext)
            {
            }

            protected override void SetRequestHeaders(HttpWebRequest webRequest)
            {
                base.SetRequestHeaders(webRequest);
                ProxyManager.ApplyProxy(webRequest);
            }
        }

        /// <summary>
        /// Appended to every base address in PrepareLogin.
        /// </summary>
        private const string ApiRoute = "/api/";

        private const string KeyA = "<KEY_A>";

        private const string KeyB = "<KEY_B>";

        private const string KeyC = "<KEY_C>";

        private const string KeyD = "<KEY_D>";

        private static string Encrypt(string text)
        {
            // The encryption key is built by joining KeyC reversed, KeyB, KeyD reversed and KeyA,
            // in that order.
            return EncryptionUtils.Encrypt(text, $"{StringUtils.Reverse(KeyC)}{KeyB}{StringUtils.Reverse(KeyD)}{KeyA}");
        }

        private static string GetKey()
        {
            // Takes 16 characters starting at index 1 of one new GUID string and 9 characters
            // starting at index 13 of another, with "OK" between them. That gives 16 + 2 + 9 = 27
            // characters, which are then passed to Encrypt.
            return RDMOWebApiClient.Encrypt($"{Guid.NewGuid().ToString().Substring(1, 16)}OK{Guid.NewGuid().ToString().Substring(13, 9)}");
        }
        /// <summary>
        /// Logs off whichever owner is set, preferring DataSource over Cloud. With neither set, it
        /// does nothing. RetryAction calls this before every second attempt.
        /// </summary>
        private void DoLogout()
        {
            if (this.DataSource != null)
            {
                this.DataSource.Logoff(false);
            }
            else if (this.Cloud != null)
            {
                this.Cloud.Logoff(false);
            }
        }

        /// <summary>
        /// With neither owner set, nothing happens, and the WebClient getter then fails with
        /// UserCancelConnectionException.
        /// </summary>
        private void Login()
        {
            if (this.DataSource != null)
            {
                this.DataSource.Login();
            }
            else
            {
                this.Cloud?.Login();
            }
        }

        /// <summary>
        /// Returns null without calling the service when the user has cancelled. The stopwatch
        /// label includes the delegate's method name only when profiling is enabled. A retry is
        /// triggered by AccessDenied while logged in, by "Not Found", or by exceptions. Exceptions
        /// thrown by RetryAction inside a catch block are not caught by the other catches and leave
        /// the method as they are.
        /// </summary>
        private T ExecuteAction<T>(ExecuteActionDelegate<T> action, bool isDataSourceRelated = true, ExecuteActionLogMode logMode  = ExecuteActionLogMode.Error) where T : BaseResultEntity
        {
            if (this.UserCanceled)
            {
                return null;
            }

            string label = "WebAPI";

            if (DebugStopwatchManager.IsProfilingEnabled)
            {
                label = $"{label}.{action.ExtractDelegateMethodName()}";
            }

            using (DebugStopwatchManager.Create(label, writeBeginAfter: true))
            {
                try
                {
                    T result = action.Invoke();
                    if (result == null)
                    {
                        return null;
                    }

                    // False succeed login POST check
                    if (this.IsLogged && result.Result == SaveResult.AccessDenied)
                    {
                        return RetryAction(action, label);
                    }

                    // GET DataSource return empty connectionssssss
                    if (result.ErrorMessage == "Not Found")
                    {
                        if (!this.IsLogged)
                        {
                            throw new UserCancelConnectionException();
                        }
                        else
                        {
                            return RetryAction(action, label);
                        }
                    }

                    return result;
                }
                catch (WebException webEx)
                {
                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // On 401, if the global manager is logged in as this data source's user,
                        // that session is logged out and back in first. The retry happens either
                        // way.
                        if (RDMOManager.IsLogged && this.DataSource != null && this.DataSource.UserName == RDMOManager.LoggedUserName)
                        {
                            RDMOManager.Logout(false);
                            RDMOManager.Login(false, false);
                        }

                        return RetryAction(action, label);
                    }

                    // WebExceptions from calls that are not data-source related are retried at
                    // once, with no logging and no go-offline check.
                    if (!isDataSourceRelated)
                    {
                        return RetryAction(action, label);
                    }
                    switch (logMode)
                    {
                        case ExecuteActionLogMode.Error:
                            // In Error mode, a true return from LogSilentError turns the failure
                            // into a cancel. Debug mode only logs.
                            if (LogManager.LogSilentError(webEx))
                            {
                                throw new UserCancelConnectionException(webEx.Message);
                            }
                            break;

                        case ExecuteActionLogMode.Debug:
                            LogManager.LogDebug(webEx);
                            break;
                    }

                    // A 503 on a data-source-related call asks the caller to go offline instead of
                    // retrying.
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw new TryGoOfflineException(webEx.Message);
                    }

                    return RetryAction(action, label);


                }
                catch (Exception ex)
                {
                    // A retry inside the try block can throw here too. For example, AccessDenied
                    // followed by a retry that throws a 500 WebException reaches the WebException
                    // catch, which logs it and retries a third time.
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    {
                        throw;
                    }
                    if (!this.UserCanceled)
                    {
                        LogManager.LogSilentError(ex);
                    }
                    // Other exceptions are logged unless the user has cancelled. After a 300 ms
                    // pause, control falls through to the final retry below.
                    Thread.Sleep(300);
                }

                if (this.UserCanceled)
                {
                    return null;
                }

                try
                {
                    return RetryAction(action, label);
                }
                catch (WebException webEx)
                {
                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                    // The final attempt maps a 503 to TryGoOfflineException only for
                    // data-source-related calls. Any other WebException is rethrown.
                    if (response != null && isDataSourceRelated && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw new TryGoOfflineException(webEx.Message);
                    }

                    throw;
                }
                catch (Exception ex)
                {
                    // Cancel exceptions propagate. Other failures become null if the user has
                    // cancelled meanwhile, and are rethrown otherwise.
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    {
                        throw;
                    }
                    else if (this.UserCanceled)
                    {
                        return null;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        private T RetryAction<T>(ExecuteActionDelegate<T> action, string label) where T : BaseResultEntity
        {
            // Waits 300 ms and logs off the owner, then makes exactly one more call under a
            // "(Retry)" label. AccessDenied on this attempt becomes UserCancelConnectionException
            // instead of another retry.
            Thread.Sleep(300);
            this.DoLogout();

            using (DebugStopwatchManager.Create($"{label} (Retry)", writeBeginAfter: true))
            {
                var result = action.Invoke();
                if (result == null)
                {
                    return null;
                }

                if (result.Result == SaveResult.AccessDenied)
                {
                    throw new UserCancelConnectionException();
                }

                return result;
            }
        }

        private RDMOLoginEntity ResetLoginInfo()
        {
            // Gives callers a non-null Error entity and clears IsLogged, so ExecuteAction stops
            // retrying AccessDenied results.
            this.IsLogged = false;
            return new RDMOLoginEntity() { Result = RDMOLoginResult.Error };
        }

        /// <summary>
        /// Covariant in T, so a delegate that returns a derived result entity fits ExecuteAction
        /// and RetryAction.
        /// </summary>
        private delegate T ExecuteActionDelegate<out T>() where T : BaseResultEntity;

        #endregion Private Methods
    }
}
