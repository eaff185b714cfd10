/*
 * Manages users and permissions for a SQL Server or SQL Azure repository. It answers capability
 * questions about the connected database, works out the current user and their role memberships,
 * and keeps application user rows in step with the matching SQL Server logins and database users.
 * Each operation goes through the parent SQLServerConnectionDataSource, opening its own connection
 * and usually a transaction. Connection protocol, encryption, db_owner and sysadmin membership and
 * the logged user name are cached in fields for the life of the instance. Saving follows
 * DoSaveUserInfo, which works in one database transaction and applies master-level rights after
 * commit, or, on SQL Azure, DoSaveUserInfoForSqlAzure, which checks and creates principals on
 * separate connections first. Statements given a failedCommands list go through
 * ExecuteNonQueryWithFailedCommands, and the list is passed to ShowFailedCommandsWarning or
 * ProcessUnableToSaveUserInfo at the end of a save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Info;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Reaches its data through Parent cast to SQLServerConnectionDataSource; many members use
    /// DataSource without a null check, so they expect that parent type.
    /// </summary>
    public class SQLServerSecuritySubDataSource : DatabaseSecuritySubDataSource
    {

        /// <summary>
        /// Hash type name passed to the salted hash helpers for the SHA1 password format, both when
        /// storing (EncryptPassword) and when checking (ValidateUserPassword).
        /// </summary>
        public const string DefaultHashPasswordType = "MD5";

        /// <summary>
        /// Null means not yet loaded. LoadConnectionInformation fills this together with
        /// cachedIsSecureConnection, and stores an empty string after an exception so later reads
        /// don't query again.
        /// </summary>
        private string cachedConnectionProtocol;
        /// <summary>
        /// Null until the first successful db_owner query; a failed query leaves it null, so the
        /// next read asks the server again.
        /// </summary>
        private bool? cachedIsDatabaseAdministrator;
        /// <summary>
        /// Encryption flag of the current session, filled by LoadConnectionInformation; false after
        /// an exception there.
        /// </summary>
        private bool? cachedIsSecureConnection;
        /// <summary>
        /// Null until the first successful sysadmin query; like the db_owner cache, failures are
        /// not cached.
        /// </summary>
        private bool? cachedIsSystemAdministrator;
        /// <summary>
        /// Name cached by CurrentLoggedUserName, from SUSER_NAME() for integrated logins or the
        /// connection user name otherwise; the server is only asked again while this is empty.
        /// </summary>
        private string currentLoggedUserName;

        /// <summary>
        /// Gives the user up to three tries at the offline password. Cancelling the prompt returns
        /// false at once, and three mismatches also return false.
        /// </summary>
        internal override bool PromptOfflinePassword(SecurityInfo securityInfo)
        {
            // The loop bound is the number of attempts: i runs 0, 1, 2.
            for (int i = 0; i < 3; i++)
            {
                var promptResult = UIService.ShowSQLServerLogin(securityInfo.OfflineUser, false, DataSource.ResolvedDatabase, string.Empty, false, true, false, true);
                if (promptResult.Cancel)
                {
                    return false;
                }

                // Compares the typed password with the stored offline hash through the
                // two-argument ValidateOfflinePassword overload.
                if (ValidateOfflinePassword(securityInfo.OfflineHash, promptResult.Password.ToSecureString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a connection string from the data source's string: with contained true the
        /// catalog is left as configured, otherwise InitialCatalog is set to master. An empty
        /// string comes back when the source string can't be parsed, even after the rewrite below.
        /// </summary>
        protected string MasterConnectionString(bool contained = false)
        {
            SqlConnectionStringBuilder csb = null;
            try
            {
                // SqlConnectionStringBuilder throws ArgumentException for keywords or values it
                // does not accept, which sends control to the rewrite.
                csb = new SqlConnectionStringBuilder(DataSource.ConnectionString);
            }
            catch (ArgumentException)
            {
                // Only the exact spelling with semicolons on both sides is rewritten to Integrated
                // Security=True; a string that fails for any other reason leaves csb null.
                if (DataSource.ConnectionString.Contains(";Integrated Security=SSPI;"))
                {
                    // Workaround for sql azure error : Secure connection is required, but server specified encrypt=False.
                    csb = new SqlConnectionStringBuilder(DataSource.ConnectionString.Replace(";Integrated Security=SSPI;", ";Integrated Security=True;"));
                }
                    
            }

            // Both branches return the builder's normalized form, not the original text.
            if (csb != null)
            {
                if (contained)
                    return csb.ToString();
                
                csb.InitialCatalog = "master";
                return csb.ToString();
            }

            return string.Empty;
        }

        private void UpdateDomainUserInfo(string userName, UserEntity user)
        {
            
        }

        /// <summary>
        /// Loads the transport name on first use; when the load fails the getter returns an empty
        /// string.
        /// </summary>
        public override string ConnectionProtocol
        {
            get
            {
                if (cachedConnectionProtocol == null && !LoadConnectionInformation())
                {
                    return string.Empty;
                }
                return cachedConnectionProtocol;
            }
        }

        /// <summary>
        /// Resolves the name in priority order: the Windows user when there is no SQL Server
        /// parent; the connection or configured user when UseDBLogin is set; a cached name; then,
        /// for integrated logins, the offline user, SUSER_NAME() or the Windows user; otherwise the
        /// connection user name. Most returned values pass through VariableManager.ExpandVariables.
        /// </summary>
        public override string CurrentLoggedUserName
        {
            get
            {
                var dataSource = DataSource;
                if (dataSource == null)
                    return VariableManager.ExpandVariables(Environment.UserName);

                // With UseDBLogin the cache is bypassed: ConnectionUserName wins when set,
                // otherwise the configured User.
                if (DataSource.UseDBLogin)
                {
                    if (!string.IsNullOrEmpty(dataSource.ConnectionUserName))
                        return VariableManager.ExpandVariables(dataSource.ConnectionUserName);

                    return VariableManager.ExpandVariables(dataSource.User);
                }

                if (!string.IsNullOrEmpty(currentLoggedUserName))
                    return VariableManager.ExpandVariables(currentLoggedUserName);

                // IntegratedSecurity or the Integrated login mode both count as integrated here.
                if (dataSource.IntegratedSecurity || dataSource.LoginMode == SqlServerLoginMode.Integrated)
                {
                    // Offline, no server query is made; the offline engine's user name wins over
                    // the Windows user name, and it is returned without variable expansion.
                    if (OfflineManager.IsOffline)
                    {
                        var offlineUserName = OfflineManager.CurrentOfflineEngine.OfflineUserName;
                        if (!string.IsNullOrEmpty(offlineUserName))
                            return offlineUserName;

                        return VariableManager.ExpandVariables(SecurityManager.CurrentWindowsUserName);
                    }

                    // Only queries SUSER_NAME() once the data source reports it can; a null answer
                    // from GetIntegratedUser leaves the cache empty, so a later read tries again.
                    if (DataSource.ReadyToQueryDatabase)
                        currentLoggedUserName = GetIntegratedUser();
                    
                    // Until the server has given a name, integrated logins report the Windows user
                    // name.
                    if (string.IsNullOrEmpty(currentLoggedUserName))
                        return VariableManager.ExpandVariables(SecurityManager.CurrentWindowsUserName);
                }
                else
                    currentLoggedUserName = dataSource.ConnectionUserName;

                // Non-integrated logins cache ConnectionUserName, which may be empty;
                // dataSource.User is used only when ExpandVariables returns null.
                return VariableManager.ExpandVariables(currentLoggedUserName) ?? dataSource.User;
            }
        }
        
        /// <summary>
        /// Chooses the scheme EncryptPassword hashes with and the PasswordFormat value written next
        /// to new hashes; ValidateUserPassword reads that column back to pick the matching check.
        /// </summary>
        public UserEntityPasswordFormat DefaultUserEntityPasswordFormat
        {
            get { return defaultUserEntityPasswordFormat; }
            set { defaultUserEntityPasswordFormat = value; }
        }

        /// <summary>
        /// SHA256 by default, so new hashes go through AdvancedEncryptionManager and are stored
        /// without a separate salt.
        /// </summary>
        private UserEntityPasswordFormat defaultUserEntityPasswordFormat = UserEntityPasswordFormat.SHA256;
        
        public override bool IsAdministratorChangePasswordAllowed
        {
            get
            {
                return true;
            }
        }

        public override bool IsAuthenticationTypeSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Allowed only online, when the security manager permits it, and when a connection user
        /// name is set and isn't exactly "sa"; the comparison is case-sensitive.
        /// </summary>
        public override bool IsChangePasswordAllowed
        {
            get
            {
                if (OfflineManager.IsOffline) return false;
                if (!SecurityManager.IsChangePasswordAllowed)
                    return false;

                var dataSource = DataSource;
                if (dataSource == null)
                    return false;

                return !string.IsNullOrEmpty(dataSource.ConnectionUserName) && dataSource.ConnectionUserName != "sa";
            }
        }

        /// <summary>
        /// Reads the encryption flag on first use; a failed load answers false.
        /// </summary>
        public override bool IsConnectionSecured
        {
            get
            {
                if (cachedIsSecureConnection == null && !LoadConnectionInformation())
                {
                    return false;
                }
                return cachedIsSecureConnection.GetValueOrDefault();
            }
        }

        public override bool IsConnectionUserOverrideSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Contained database users are offered only on SQL Azure sources.
        /// </summary>
        public override bool IsContainedDatabaseUserSupported
        {
            get
            {
                return IsSqlAzure;
            }
        }

        public override bool IsCreateDatabaseLoginSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsCustomRoleSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns false without querying when UseDBLogin is set. Otherwise asks
        /// is_rolemember('db_owner') once and caches the answer; the function returns 1 for
        /// members, so any value above zero counts as membership.
        /// </summary>
        public override bool IsDatabaseAdministrator
        {
            get
            {
                if (DataSource.UseDBLogin)
                    return false;

                if (cachedIsDatabaseAdministrator != null)
                    return cachedIsDatabaseAdministrator.GetValueOrDefault();
                
                try
                {
                    // A fresh connection is used, so the role check runs for the identity in the
                    // data source's connection string.
                    using (var dbConnection = DataSource.CreateDbConnection())
                    {
                        DataSource.OpenConnection(dbConnection);
                        int isMember = DataSource.ExecuteScalar("SELECT is_rolemember('db_owner');", dbConnection);
                        cachedIsDatabaseAdministrator = isMember > 0;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged quietly and reported as not an administrator, without
                    // caching, so the next read retries.
                    LogManager.LogSilentError(ex);
                    return false;
                }

                return cachedIsDatabaseAdministrator.GetValueOrDefault();
            }
        }

        public override bool IsFixSqlLoginSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsGetRepositoryNameSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsHasAccessSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsLoginEmailSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsOfflinePasswordValidationSupported
        {
            get
            {
                // False for the three Windows-style login modes, which ValidateOfflinePassword
                // accepts without a hash check (Integrated and ActiveDirectoryIntegrated on SQL
                // Azure, Windows elsewhere).
                return DataSource.LoginMode != SqlServerLoginMode.ActiveDirectoryIntegrated && DataSource.LoginMode != SqlServerLoginMode.Integrated && DataSource.LoginMode != SqlServerLoginMode.Windows;
            }
        }

        public override bool IsOfflineTwoFactorSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsPermissionChangedSupported
        {
            get
            {
                // Several capability flags compare DatabaseVersion with a minimum schema version;
                // this one needs 410 or later.
                return DataSource.DatabaseVersion >= 410;
            }
        }
        
        public override bool IsPrivateVaultDatabaseSupported => true;

        public override bool IsPromptRefreshAllVaultsOnStartupSupported
        {
            get
            {
                return true;
            }
        }

        public bool IsRDMSMode
        {
            get
            {
                var dataSource = DataSource;
                if (dataSource == null)
                    return false;

                return dataSource.IsRDMSMode;
            }
        }

        /// <summary>
        /// Needs RDMS mode and schema version 388 or later; a missing SQL Server parent answers
        /// false.
        /// </summary>
        public override bool IsRepositoryNotificationSupported
        {
            get
            {
                var dataSource = DataSource;
                if (dataSource == null)
                    return false;

                return dataSource.IsRDMSMode && DataSource.DatabaseVersion >= 388;
            }
        }

        public override bool IsRepositorySupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsRepositorySwitchSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsSQLWindowsAuthenticationSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Same pattern as IsDatabaseAdministrator, but asks IS_SRVROLEMEMBER('sysadmin'), a
        /// server-level role, instead of a role in the current database.
        /// </summary>
        public override bool IsSystemAdministrator
        {
            get
            {
                if (DataSource.UseDBLogin)
                    return false;

                if (cachedIsSystemAdministrator != null)
                    return cachedIsSystemAdministrator.GetValueOrDefault();

                try
                {
                    using (var dbConnection = DataSource.CreateDbConnection())
                    {
                        DataSource.OpenConnection(dbConnection);
                        int isMember = DataSource.ExecuteScalar("SELECT IS_SRVROLEMEMBER('sysadmin');", dbConnection);
                        cachedIsSystemAdministrator = isMember > 0;
                    }
                }
                catch(Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    return false;
                }

                return cachedIsSystemAdministrator.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Transfer needs schema version 397 or later.
        /// </summary>
        public override bool IsTransferRepositorySupported
        {
            get
            {
                return DataSource.DatabaseVersion >= 397;
            }
        }

        public override bool IsUserAccountSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserLicenceTypeModeSupported
        {
            get
            {
                return DataSource.DatabaseVersion >= 398;
            }
        }

        /// <summary>
        /// Gate for the UserMustChangePasswordAtNextLogon column: ChangePassword, ResetPassword and
        /// the account updates touch that column only at schema version 307 or later.
        /// </summary>
        public override bool IsUserMustChangePasswordAtNextLogonSupported
        {
            get
            {
                return DataSource.DatabaseVersion >= 307;
            }
        }

        public override bool IsUserProfileJobTitleSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserProfilePhoneNumbersSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserProfileSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserRenameSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserRoleSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsUserTemplateSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Windows authentication is offered for every SQL Server source except SQL Azure, and not
        /// when the parent is another kind of source.
        /// </summary>
        public override bool IsWindowsAuthenticationSupported
        {
            get
            {
                var dataSource = DataSource;
                if (dataSource == null)
                    return false;

                return !dataSource.SqlAzure;
            }
        }

        /// <summary>
        /// On SQL Azure the warning names both Integrated and ActiveDirectoryIntegrated modes;
        /// elsewhere it names only Windows mode, matching the modes ValidateOfflinePassword lets
        /// through.
        /// </summary>
        public override string OfflinePasswordValidationWarning
        {
            get
            {
                if (IsSqlAzure)
                    return string.Format(UIResources.lblPromptForCredentialsOfflineWarningDouble, LocalizationManager.GetEnumText(SqlServerLoginMode.Integrated), LocalizationManager.GetEnumText(SqlServerLoginMode.ActiveDirectoryIntegrated));

                return string.Format(UIResources.lblPromptForCredentialsOfflineWarningSingle, LocalizationManager.GetEnumText(SqlServerLoginMode.Windows));
            }
        }

        protected bool IsSqlAzure
        {
            get
            {
                var dataSource = DataSource;
                return dataSource != null && dataSource.SqlAzure;
            }
        }

        /// <summary>
        /// Null when Parent is not a SQLServerConnectionDataSource; only some members check for
        /// that before use.
        /// </summary>
        private SQLServerConnectionDataSource DataSource
        {
            get
            {
                return Parent as SQLServerConnectionDataSource;
            }
        }

        /// <summary>
        /// Changes the password of the given user, or of the current user when userEntity is null.
        /// Application accounts (ServerUserType.None) first authenticate with the old password,
        /// then get a new hash in UserAccount; SQL-authenticated accounts run ALTER LOGIN or ALTER
        /// USER with OLD_PASSWORD on a second connection. Database failures inside the
        /// transactional block end in false, and on success the data source's stored password and
        /// ConnectionPassword are updated and options saved.
        /// </summary>
        public override bool ChangePassword(UserEntity userEntity, SecureString oldPassword, SecureString newPassword, out string message)
        {
            message = null;

            var ds = DataSource;
            if (ds == null) return false;

            if (OfflineManager.IsOffline) return false;

            if (userEntity == null)
                userEntity = GetUser();

            if (userEntity == null) return false;

            if (!userEntity.UserAccount.IsChangePasswordAllowed) return false;

            // Users whose server type is only assumed are refused outright.
            if (userEntity.UserSecurity.IsServerUserTypeAssumed)
                return false;

            // A SQL-authenticated user that isn't a contained database user has a server login, so
            // the statement below uses ALTER LOGIN; every other case uses ALTER USER.
            var isLogin = !(userEntity.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity()).ContainedDatabaseUser
                          && userEntity.UserSecurity.ServerUserType == ServerUserType.SQLServerAuthentication;

            using (var dbConnection = ds.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                try
                {
                    // This outer transaction carries the UserAccount updates; the ALTER statement
                    // runs in its own transaction on another connection.
                    var dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        // Parsed again here only for UserID; a parse failure is rethrown by the
                        // inner catch and ends in false in the outer one.
                        var csb = new SqlConnectionStringBuilder(DataSource.ConnectionString);
                        var serverUserType = userEntity.UserSecurity.ServerUserType;
                        switch (serverUserType)
                        {
                            case ServerUserType.None:
                                // The old password is verified against the repository's own
                                // credentials first; a mismatch returns false before any update.
                                if(!DataSource.AuthenticateCustom(CurrentLoggedUserName, oldPassword))
                                    return false;
                                
                                string passwordString = StringUtils.FromSecureString(newPassword);

                                // Hashes in place: passwordString becomes the hash, and salt is
                                // null for the SHA256 format.
                                EncryptPassword(ref passwordString, out string salt);

                                // Newer schemas also clear the must-change flag and record the
                                // hash format used, so ValidateUserPassword later picks the
                                // matching check.
                                if (IsUserMustChangePasswordAtNextLogonSupported)
                                {
                                    var statementParameters = new[]
                                    {
                                        DataSource.CreateParameter("@Password", passwordString), 
                                        DataSource.CreateParameter("@PasswordSalt", salt),
                                        DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false),
                                        DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                                        DataSource.CreateParameter("@ID", userEntity.UserSecurity.ID),
                                    };

                                    ds.ExecuteNonQuery("update dbo.UserAccount\n" +
                                                        "set Password = @Password, PasswordSalt = @PasswordSalt, UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon, PasswordFormat = @PasswordFormat\n" +
                                                        "where ID = @ID",
                                                        dbTransaction, statementParameters);
                                }
                                else
                                {
                                    var statementParameters = new[]
                                    {
                                        DataSource.CreateParameter("@Password", passwordString),
                                        DataSource.CreateParameter("@PasswordSalt", salt),
                                        DataSource.CreateParameter("@ID", userEntity.UserSecurity.ID),
                                    };

                                    ds.ExecuteNonQuery("update dbo.UserAccount\n" +
                                                        "set Password = @Password, PasswordSalt = @PasswordSalt\n" +
                                                        "where ID = @ID",
                                                        dbTransaction, statementParameters);
                                }

                                break;

                            case ServerUserType.SQLServerAuthentication:
                                // Uses the User ID in the connection string, falling back to the
                                // current user name; on SQL Azure the part after '@' is dropped,
                                // so "user@server" becomes "user".
                                var logonValue = csb.UserID ?? CurrentLoggedUserName;

                                if (IsSqlAzure && !string.IsNullOrEmpty(logonValue) && logonValue.Contains("@"))
                                    logonValue = logonValue.Split('@').First();

                                // Opened with isContained set to isLogin; its own transaction is
                                // committed before the outer transaction, so the server password
                                // changes even if the later flag update fails.
                                using (var dbConnection1 = ds.CreateDbConnection(isContained: isLogin))
                                {
                                    DataSource.OpenConnection(dbConnection1);
                                    var dbTransaction2 = dbConnection1.BeginTransaction();
                                    try
                                    {
                                        // Single quotes in both passwords are doubled and ']' in
                                        // the name is doubled by EscapeForSQLStatement, so each
                                        // value stays inside its literal or brackets.
                                        ds.ExecuteNonQuery($"alter {(isLogin ? "login" : "user")} [" + EscapeForSQLStatement(logonValue) + "] with password = '" +
                                                           StringUtils.FromSecureString(newPassword).Replace("'", "''") + "' old_password = '" +
                                                           StringUtils.FromSecureString(oldPassword).Replace("'", "''") + "';", dbTransaction2);
                                        dbTransaction2.Commit();

                                        // Clears every SqlClient pool so pooled connections opened
                                        // with the old credentials are not reused.
                                        SqlConnection.ClearAllPools();
                                    }
                                    catch (Exception ex)
                                    {
                                        DataSource.Rollback(dbTransaction2);

                                        // Errors with one of the listed SQL Server error numbers
                                        // are reported back through message and give false; any
                                        // other error is logged and rethrown, and the outer catch
                                        // turns it into false as well.
                                        if(ErrorManager.IsSQLException(ex, 15114, 15115, 15116, 15117, 15118, 15119, 15120))
                                        {
                                            message = ex.Message;
                                            return false;
                                        }

                                        LogManager.LogDebug(ex);
                                        throw;
                                    }
                                }

                                // This update uses the outer transaction and connection, which
                                // were opened before the password changed.
                                if (IsUserMustChangePasswordAtNextLogonSupported) //we must unset this flag since the user has changed is password
                                {
                                    var param = new[] { DataSource.CreateParameter("@ID", userEntity.UserSecurity.ID),
                                                        DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false) };
                                    ds.ExecuteNonQuery("update dbo.UserAccount\n" +
                                                        "set UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon" +
                                                        "\nwhere ID = @ID", dbTransaction, param);
                                }
                                break;

                            default:
                                return false;
                        }
                        // Only the None and SQLServerAuthentication cases reach this commit; other
                        // types returned false above.
                        dbTransaction.Commit();
                    }
                    catch(Exception ex)
                    {
                        DataSource.Rollback(dbTransaction);
                        LogManager.LogDebug(ex);
                        throw;
                    }
                }
                catch
                {
                    // Swallows what the inner catch rethrew, so callers see false instead of an
                    // exception; message stays null in that case.
                    return false;
                }
            }

            // When the source doesn't ask for a password each time, the new one is kept on the
            // data source so OptionManager.SaveOptions can persist it.
            if (!ds.AlwaysAskForPassword)
                ds.Password = StringUtils.FromSecureString(newPassword);

            OptionManager.SaveOptions();

            ds.ConnectionPassword = newPassword;
            return true;
        }

        /// <summary>
        /// Removes a user's rows and, where needed, their database user and server login in one
        /// transaction. Failures roll back, are logged and shown to the user, and return false.
        /// MustDeleteLogin runs first and may ask the user a question before anything is deleted.
        /// </summary>
        public override bool DeleteUser(UserEntity user)
        {
            // Evaluated before the transaction opens, since it may query master and show a
            // confirmation dialog.
            var isSqlLogin = MustDeleteLogin(user);
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    // Rows referencing the user are cleared before UserAccount goes: group
                    // memberships deleted, connection log entries detached, to-do items handed to
                    // the current user, then the profile deleted.
                    var existsSql = "delete from dbo.UserGroupInfo where UserInfoID = ?";
                    var existsParam = new[] { DataSource.CreateParameter("@UserInfoID", user.UserAccount.ID) };
                    DataSource.ExecuteNonQuery(existsSql, dbTransaction, existsParam);

                    existsSql = "update dbo.ConnectionLog set UserInfoID = null where UserInfoID = ?";
                    existsParam = new[] { DataSource.CreateParameter("@UserInfoID", user.UserAccount.ID) };
                    DataSource.ExecuteNonQuery(existsSql, dbTransaction, existsParam);

                    existsSql = "update dbo.Todo set UserInfoID = @CurrentUserInfoID where UserInfoID = @OldUserInfoID";
                    existsParam = new[] { DataSource.CreateParameter("@CurrentUserInfoID", SecurityManager.UserInfoID),
                                          DataSource.CreateParameter("@OldUserInfoID", user.UserAccount.ID) };
                    DataSource.ExecuteNonQuery(existsSql, dbTransaction, existsParam);

                    existsSql = "delete from dbo.UserProfile where ID = ?";
                    existsParam = new[] { DataSource.CreateParameter("@ID", user.UserProfile.ID) };
                    DataSource.ExecuteNonQuery(existsSql, dbTransaction, existsParam);

                    // Remembers the highest history ID for the user before the deletes, then
                    // stamps date and names on that user's history rows with a higher ID, that is,
                    // rows added during this batch. With no earlier history, @HistoryID is null
                    // and the comparison matches no rows.
                    existsSql = "declare @HistoryID int;\n" +
                                "select @HistoryID = max(ID) from dbo.UserInfoHistory where UserInfoID = @UserID;\n" +
                                "delete from dbo.UserRole where UserID = @UserID;\n" +
                                "delete from dbo.UserAccount where ID = @UserID;\n" +
                                "update dbo.UserInfoHistory\n" +
                                "set ModifiedDate = @ModifiedDate\n" +
                                "   ,ModifiedUsername = @ModifiedUsername\n" +
                                "   ,ModifiedLoggedUserName = @ModifiedLoggedUserName\n" +
                                "where ID > @HistoryID and UserInfoID = @UserID;";
                    existsParam = new[] { DataSource.CreateParameter("@UserID", user.UserAccount.ID),
                                          DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                          DataSource.CreateParameter("@ModifiedUsername", SecurityManager.CurrentWindowsUserName.ToDBString()),
                                          DataSource.CreateParameter("@ModifiedLoggedUserName", SecurityManager.CurrentLoggedUserName.ToDBString()) };
                    DataSource.ExecuteNonQuery(existsSql, dbTransaction, existsParam);

                    // The database principal name differs from the stored name for federated Azure
                    // AD users; GetFormatedSQLUserName builds the form the server uses.
                    var formattedSQLUserName = GetFormatedSQLUserName(user);
                    // The DROP USER runs only if the principal exists in this database, so an
                    // application-only user doesn't make the delete fail.
                    if (UserExists(formattedSQLUserName, dbTransaction))
                    {
                        existsSql = $"drop user [{EscapeForSQLStatement(formattedSQLUserName)}]";
                        DataSource.ExecuteNonQuery(existsSql, dbTransaction);
                    }

                    if (isSqlLogin)
                    {
                        var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
                        // Unless the user is contained, the login is dropped on a separate master
                        // connection with its own transaction, committed before the database
                        // transaction below.
                        using (var masterConnection = securityObject.ContainedDatabaseUser ? null : DataSource.CreateDbConnection(MasterConnectionString()))
                        {
                            if (masterConnection != null)
                                DataSource.OpenConnection(masterConnection);

                            // For contained users the DROP LOGIN joins dbTransaction and is
                            // committed or rolled back with it, which is why the commit and
                            // rollback below skip that case.
                            var masterTransaction = masterConnection == null ? dbTransaction : masterConnection.BeginTransaction();
                            try
                            {
                                existsSql = $"drop login [{EscapeForSQLStatement(formattedSQLUserName)}]";
                                DataSource.ExecuteNonQuery(existsSql, masterTransaction);

                                if (!securityObject.ContainedDatabaseUser)
                                    masterTransaction.Commit();
                            }
                            catch (Exception)
                            {
                                if (!securityObject.ContainedDatabaseUser)
                                    DataSource.Rollback(masterTransaction);

                                throw;
                            }
                        }
                    }

                    dbTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    DataSource.Rollback(dbTransaction);
                    Parent.LogError(ex);
                    UIService.ShowValidationMessage(Properties.MsgResources.UnableToDeleteTheUserCrLfCrLf + ex.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Looks up the application (ServerUserType.None) account by name and returns its ID, hash,
        /// salt, server type and password format, or null when no row matches or reading fails.
        /// Schemas before version 306 select a constant 0 as PasswordFormat.
        /// </summary>
        public override UserLoginData GetUserLoginData(string userName)
        {
            string command;
            if (DataSource.DatabaseVersion < 306)
            {
                command = @"select ua.ID, ua.Password, ua.PasswordSalt, us.AuthenticationType, 0 as PasswordFormat
from UserAccount ua
	inner join UserSecurity us on us.ID = ua.ID
Where us.Name = ? and us.AuthenticationType = ?";    
            }
            else
            {
                command = @"select ua.ID, ua.Password, ua.PasswordSalt, us.AuthenticationType, ua.PasswordFormat
from UserAccount ua
	inner join UserSecurity us on us.ID = ua.ID
Where us.Name = ? and us.AuthenticationType = ?";    
            }
            
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);
                var statementParameters = new[]
                {
                    DataSource.CreateParameter("@Name", userName),
                    DataSource.CreateParameter("@UserType", ServerUserType.None),
                };
                // Only the first matching row is read; reader errors are logged quietly and also
                // end in null.
                using (var reader = DataSource.ExecuteReader(command, dbConnection, statementParameters))
                {
                    try
                    {
                        if (reader.Read())
                        {
                            return new UserLoginData()
                            {
                                UserID = reader.GetGuid(0),
                                PasswordHash = DataReaderUtils.ReadString(reader, 1),
                                Salt = DataReaderUtils.ReadString(reader, 2),
                                ServerUserType = (ServerUserType)DataReaderUtils.ReadInt(reader, 3, 5),
                                PasswordFormat = (UserEntityPasswordFormat)DataReaderUtils.ReadInt(reader, 4, 0),
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentError(ex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the distinct IDs of users with an active subscription, or null after logging
        /// when the query fails.
        /// </summary>
        public override Guid[] GetUsersWithSubscription()
        {
            try
            {
                // Each value in the first column is cast straight to Guid.
                return DataSource.GetData("select distinct UserID from dbo.Subscription where IsActive = 1").Rows.Cast<DataRow>().Select(r => (Guid)r[0]).ToArray();
            }
            catch (Exception ex)
            {
                Parent.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Sets a new password without the old one: application accounts get a new hash in
        /// UserAccount, SQL-authenticated accounts get ALTER LOGIN or ALTER USER with PASSWORD.
        /// Returns false for integrated-security logins and unsupported user types; errors after
        /// the transaction starts are logged, rolled back and give false.
        /// </summary>
        public override bool ResetPassword(UserEntity user, string newPassword)
        {
            var ds = DataSource;
            if (ds == null) return false;
            
            // The same login-versus-contained-user decision as ChangePassword: only non-contained
            // SQL-authenticated users get ALTER LOGIN.
            var customSecurityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            var isSqlLogin = !customSecurityObject.ContainedDatabaseUser
                && user.UserSecurity.ServerUserType == ServerUserType.SQLServerAuthentication;
            // Opened with isContained set to isSqlLogin, the same flag ChangePassword passes for
            // logins.
            using (var dbConnection = ds.CreateDbConnection(isContained: isSqlLogin))
            {
                DataSource.OpenConnection(dbConnection);

                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var userType = user.UserSecurity.ServerUserType;
                    switch (userType)
                    {
                        case ServerUserType.None:
                            string passwordString = newPassword;
                            EncryptPassword(ref passwordString, out string salt);

                            if (IsUserMustChangePasswordAtNextLogonSupported)
                            {
                                var statementParameters = new[]
                                {
                                    DataSource.CreateParameter("@Password", passwordString), 
                                    DataSource.CreateParameter("@PasswordSalt", salt),
                                    DataSource.CreateParameter("@ID", user.UserAccount.ID),
                                    DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false),
                                    DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                                };
                                ds.ExecuteNonQuery("update dbo.UserAccount \n" +
                                                    "set Password = @Password, PasswordSalt = @PasswordSalt, UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon, PasswordFormat = @PasswordFormat\n" +
                                                    "where ID = @ID",
                                                    dbTransaction, statementParameters);
                            }
                            else
                            {
                                var statementParameters = new[]
                                {
                                    DataSource.CreateParameter("@Password", passwordString), 
                                    DataSource.CreateParameter("@PasswordSalt", salt),
                                    DataSource.CreateParameter("@ID", user.UserAccount.ID),
                                };
                                ds.ExecuteNonQuery("update dbo.UserAccount set Password = @Password, PasswordSalt = @PasswordSalt where ID = @ID",
                                                    dbTransaction, statementParameters);
                            }
                            break;

                        case ServerUserType.SQLServerAuthentication:
                            // Windows-backed logins have no SQL password to reset.
                            if (customSecurityObject.IntegratedSecurity)
                                return false;

                            // Quotes in the password are doubled and ']' in the name is doubled,
                            // so both stay inside their literal and brackets.
                            var alterStatement = $"alter {(isSqlLogin ? "login" : "user")} [{EscapeForSQLStatement(user.UserSecurity.Name)}] with password = '{newPassword.Replace("'", "''")}'";
                            ds.ExecuteNonQuery(alterStatement, dbTransaction);
                            if (IsUserMustChangePasswordAtNextLogonSupported)
                            {
                                var statementParameters = new[]
                                {
                                    DataSource.CreateParameter("@ID", user.UserAccount.ID),
                                    DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", false)
                                };
                                // For logins the flag update goes through the overload without a
                                // transaction, so it is not part of dbTransaction; contained users
                                // update inside it.
                                if (isSqlLogin)
                                    ds.ExecuteNonQuery("update dbo.UserAccount set UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon where ID = @ID", statementParameters);
                                else
                                    ds.ExecuteNonQuery("update dbo.UserAccount set UserMustChangePasswordAtNextLogon = @UserMustChangePasswordAtNextLogon where ID = @ID", dbTransaction, statementParameters);
                            }
                            break;

                        default:
                            return false;
                    }
                    dbTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    DataSource.Rollback(dbTransaction);
                    LogManager.LogDebug(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a hashed password to UserAccount inside the caller's transaction. An empty or
        /// null password sets both Password and PasswordSalt to null. Before schema version 306 the
        /// PasswordFormat column is left alone.
        /// </summary>
        public void SavePassword(UserEntity user, string password, IDbTransaction dbTransaction)
        {
            string passwordSalt = null;
            // Hashing replaces password in place and sets passwordSalt, which is null for SHA256.
            if (!string.IsNullOrEmpty(password))
            {
                EncryptPassword(ref password, out passwordSalt);
            }
            else
            {
                password = null;
            }

            // The two statements differ only in writing PasswordFormat.
            if (DataSource.DatabaseVersion < 306)
            {
                var requestParameters = new[]
                {
                    DataSource.CreateParameter("@Password", password),
                    DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                    DataSource.CreateParameter("@ID", user.UserAccount.ID),
                };
                DataSource.ExecuteNonQuery("update dbo.UserAccount set Password = ?, PasswordSalt = ? where ID = ?", dbTransaction, requestParameters);
            }
            else //SqlRepositoryPasswordUserFormat is supported since database in already upgraded at the version 306
            {            
                var requestParameters = new[]
                {
                    DataSource.CreateParameter("@Password", password),
                    DataSource.CreateParameter("@PasswordSalt", passwordSalt),
                    DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                    DataSource.CreateParameter("@ID", user.UserAccount.ID),
                };
                DataSource.ExecuteNonQuery("update dbo.UserAccount set Password = ?, PasswordSalt = ?, PasswordFormat = ? where ID = ?", dbTransaction, requestParameters);
            }
        }

        /// <summary>
        /// Wraps the user ID and two-factor settings in a SecurityKeyInfo, serializes it to XML and
        /// stores it in UserAccount.SecurityKey; errors are logged and give false.
        /// </summary>
        public override bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            var requestParameters = new List<IDataParameter>();


            var securityKeyInfo = new SecurityKeyInfo();
            securityKeyInfo.UserInfoID = userSecurityEntityID;
            securityKeyInfo.TwoFactorInfo = twoFactorInfo;

            requestParameters.Add(DataSource.CreateParameter("@SecurityKey", securityKeyInfo.ToXml()));
            requestParameters.Add(DataSource.CreateParameter("@ID", userSecurityEntityID));

            try
            {
                DataSource.ExecuteNonQuery("update dbo.UserAccount set SecurityKey = @SecurityKey where ID = @ID", requestParameters.ToArray());
            }
            catch(Exception ex)
            {
                Parent.LogError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// When saveElement isn't All, the repository and serial parts are saved first by their own
        /// methods and their flags cleared. If nothing else remains, the result of the last of
        /// those saves is returned; for Repository|Serial both are saved and the serial result
        /// comes back. Any remaining flag leads to a full save on the SQL Azure or on-premises
        /// path.
        /// </summary>
        public override SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData saveUserInfoCustomData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            if (saveElement != SaveUserElement.All)
            {
                var offlineResult = SaveDataRowResult.Cancel;

                // Stays Cancel if neither part was requested, though then saveElement can't be
                // None unless it started as None.
                if ((saveElement & SaveUserElement.Repository) == SaveUserElement.Repository)
                {
                    offlineResult = SaveUserRepository(user);
                    // Subtracting clears the bit only because the test above proved it was set.
                    saveElement -= SaveUserElement.Repository;
                }

                if ((saveElement & SaveUserElement.Serial) == SaveUserElement.Serial)
                {
                    offlineResult = SaveUserSerials(user);
                    saveElement -= SaveUserElement.Serial;
                }

                if (saveElement == SaveUserElement.None)
                    return offlineResult;
            }

            // The cast gives null for other custom data types, and both save paths return Cancel
            // on null.
            if (IsSqlAzure)
                return DoSaveUserInfoForSqlAzure(user, editMode, password, saveUserInfoCustomData as SecuritySubDataSource.SaveUserInfoAdvancedCustomData, userGroupInfos);

            return DoSaveUserInfo(user, editMode, password, saveUserInfoCustomData as SecuritySubDataSource.SaveUserInfoAdvancedCustomData, userGroupInfos);
        }

        /// <summary>
        /// Sets or clears the ResetTwoFactor flag for one account; errors are logged and nothing is
        /// reported to the caller.
        /// </summary>
        public override void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            var requestParameters = new List<IDataParameter>();
            requestParameters.Add(DataSource.CreateParameter("@ResetTwoFactor", resetTwoFactor));
            requestParameters.Add(DataSource.CreateParameter("@ID", userID));

            try
            {
                DataSource.ExecuteNonQuery("update dbo.UserAccount set ResetTwoFactor = ? where ID = ?", requestParameters.ToArray());
            }
            catch (Exception ex)
            {
                Parent.LogError(ex);
            }
        }

        /// <summary>
        /// A SecurityManagerOverride on the source decides the list; without one, SQL
        /// authentication and application users are offered, plus AD group users on SQL Azure.
        /// </summary>
        public override ServerUserType[] SupportedServerUserTypes()
        {
            if (!(Parent is SQLServerConnectionDataSource dataSource))
                return base.SupportedServerUserTypes();

            if (dataSource.SecurityManagerOverride == null)
            {
                if (dataSource.SqlAzure)
                    return new[] { ServerUserType.SQLServerAuthentication, ServerUserType.None, ServerUserType.ADGroupUser };

                return new[] { ServerUserType.SQLServerAuthentication, ServerUserType.None };
            }

            return dataSource.SecurityManagerOverride.SupportedServerUserTypes();
        }

        /// <summary>
        /// Clears the lockout flag and failed-attempt count for each name in one transaction; any
        /// failure undoes them all, shows a message and returns Cancel. An empty array commits an
        /// empty transaction and returns Update.
        /// </summary>
        public override SaveDataRowResult UnlockUsers(string[] users)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    // Names that match no row update nothing and raise no error.
                    foreach (var userName in users)
                    {
                        var requestParameters = new[] { DataSource.CreateParameter("@Name", userName) };
                        DataSource.ExecuteNonQuery("update dbo.UserSecurity set IsLockedOut = 0, FailedPasswordAttemptCount = 0 where Name = ?", dbTransaction, requestParameters);
                    }

                    dbTransaction.Commit();
                    return SaveDataRowResult.Update;
                }
                catch (Exception ex)
                {
                    DataSource.Rollback(dbTransaction);
                    Parent.LogError(ex);
                    UIService.ShowValidationMessage(Properties.MsgResources.UnableToSaveTheGroupCrLfCrLf + ex.Message);
                    return SaveDataRowResult.Cancel;
                }
            }
        }

        /// <summary>
        /// Renames application users and non-integrated SQL-authenticated users; null users and
        /// other types return false. The old name is read before the rows change, so the server
        /// principal can then be renamed from old to new in the same transaction.
        /// </summary>
        public override bool UpdateUserName(UserEntity user)
        {
            if (user == null
                || user.UserSecurity.ServerUserType != ServerUserType.None && (user.UserSecurity.ServerUserType != ServerUserType.SQLServerAuthentication || user.UserSecurity.GetCustomSecurityObject().IntegratedSecurity))
            {
                return false;
            }

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var requestParameters = new[]
                    {
                        DataSource.CreateParameter("@Name", user.UserSecurity.Name),
                        DataSource.CreateParameter("@ID", user.UserSecurity.ID),
                    };
                    // One batch reads the old name into @output, renames UserSecurity and
                    // UserProfile, and returns @output as the scalar result.
                    var oldUserName = DataSource.ExecuteScalar<string>("declare @output nvarchar(100);\n" +
                        "select @output = Name from dbo.UserSecurity where ID = @ID;\n" +
                        "update dbo.UserSecurity set Name = @Name where ID = @ID;\n" +
                        "update dbo.UserProfile set Name = @Name where UserID = @ID;\n" +
                        "select @output", dbTransaction,
                        requestParameters);

                    if (user.UserSecurity.ServerUserType == ServerUserType.SQLServerAuthentication)
                    {
                        // Contained users are renamed with ALTER USER, others with ALTER LOGIN;
                        // the doubled braces leave {0} and {1} for string.Format to fill with the
                        // escaped old and new names.
                        var statementTemplate = string.Format($"alter {(user.UserSecurity.GetCustomSecurityObject().ContainedDatabaseUser ? "user" : "login")} [{{0}}] with name = [{{1}}];",
                            EscapeForSQLStatement(oldUserName), EscapeForSQLStatement(user.UserSecurity.Name));
                        DataSource.ExecuteNonQuery(statementTemplate, dbTransaction);
                    }

                    dbTransaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    dbTransaction.Rollback();
                    LogManager.LogSilentError(ex);
                    return false;
                }
            }
        }

        public override bool ValidateOfflinePassword(SecurityInfo securityInfo)
        {
            //we ignore the hash value since the only way it can be validate is through the connection already open when the repository has been opened
            //the object securityInfo is already updated when the repository has been success fully opened..
            if (IsSqlAzure)
            {
                // On SQL Azure, both Windows-backed Azure modes are accepted without a hash check.
                if (DataSource.LoginMode == SqlServerLoginMode.Integrated || DataSource.LoginMode == SqlServerLoginMode.ActiveDirectoryIntegrated)
                {
                    return true;
                }
            }
            // On SQL Azure, Windows mode isn't accepted here and falls through to the hash check.
            if(!IsSqlAzure && DataSource.LoginMode == SqlServerLoginMode.Windows)
            {
                return true;
            }

            // Every other combination, such as SQL authentication, goes to the base hash check.
            return base.ValidateOfflinePassword(securityInfo);
        }

        /// <summary>
        /// Checks a password against the data from GetUserLoginData. The SHA1 format rehashes with
        /// the stored salt and compares with FixedTimeEquals; the SHA256 format hands the stored
        /// hash to VerifyHashedPassword with no separate salt; any other format fails.
        /// </summary>
        public bool ValidateUserPassword(UserLoginData loginData, SecureString password)
        {
            if(loginData.PasswordFormat == UserEntityPasswordFormat.SHA1)
            {
                var hashedPassword = EncryptionManager.HashPassword(StringUtils.FromSecureString(password), loginData.Salt, DefaultHashPasswordType);
                return FixedTimeEquals(loginData.PasswordHash, hashedPassword);
            }
            else if(loginData.PasswordFormat == UserEntityPasswordFormat.SHA256)
            {
                return AdvancedEncryptionManager.VerifyHashedPassword(loginData.PasswordHash, StringUtils.FromSecureString(password));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// On SQL Azure the name is cut at '@' by StringUtils.TrimAfter; elsewhere, and for null or
        /// empty input, it is returned unchanged.
        /// </summary>
        internal override string GetNameAlias(string user)
        {
            if (string.IsNullOrEmpty(user))
                return user;

            if (IsSqlAzure)
                return StringUtils.TrimAfter(user, "@", true);

            return user;
        }

        /// <summary>
        /// Compares two strings without stopping at the first difference: the length XOR seeds diff
        /// and each shared position ORs in the XOR of its characters. Example: "abc" and "abd" give
        /// 0 from the lengths, then 'c' ^ 'd' = 7, so diff is 7 and the result false. Two nulls are
        /// equal, one null is not.
        /// </summary>
        private static bool FixedTimeEquals(string left, string right)
        {
            if (left == null || right == null)
                return left == right;

            // Different lengths make diff non-zero before the loop, so a matching prefix can't
            // produce a false match.
            var diff = left.Length ^ right.Length;
            for (int i = 0; i < left.Length && i < right.Length; i++)
                diff |= left[i] ^ right[i];

            return diff == 0;
        }

        /// <summary>
        /// Doubles ']' so a name can sit inside [ ] brackets: "a]b" becomes "a]]b". Null and empty
        /// pass through. Single quotes are not changed; literals are escaped where they are built.
        /// </summary>
        private static string EscapeForSQLStatement(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Replace("]", "]]");
        }

        /// <summary>
        /// Returns the stored name, or for users with an AzureADFederation value the external-user
        /// form: '@' replaced by '_', then "#EXT#@" and the federation value. A null user or empty
        /// name gives null; a supplied securityObject saves reading it again.
        /// </summary>
        private static string GetFormatedSQLUserName(UserEntity user, CustomSecurity securityObject = null)
        {
            if (user == null)
                return null;

            if (string.IsNullOrEmpty(user.UserSecurity.Name))
                return null;

            var userName = user.UserSecurity.Name;
            if (securityObject == null)
                securityObject = user.UserSecurity.GetCustomSecurityObject();

            if (securityObject == null)
                return userName;

            if (string.IsNullOrEmpty(securityObject.AzureADFederation))
                return userName;
            
            return $"{(userName.Replace("@", "_"))}#EXT#@{securityObject.AzureADFederation}";
        }
        
        #region Password protection - SHA1 and SHA256
        /// <summary>
        /// Replaces password with its hash according to DefaultUserEntityPasswordFormat: SHA1 gets
        /// a new salt from EncryptionUtils.GenerateSalt and a salted hash using
        /// DefaultHashPasswordType; SHA256 gets AdvancedEncryptionManager.HashPassword with a null
        /// salt. For any other format the password is left as given and the salt is null.
        /// </summary>
        private void EncryptPassword(ref string password, out string passwordSalt)
        {
            if (DefaultUserEntityPasswordFormat == UserEntityPasswordFormat.SHA1)
            {
                passwordSalt = EncryptionUtils.GenerateSalt();
                password = EncryptionUtils.HashPassword(password, passwordSalt, DefaultHashPasswordType);
                return;
            }
            else if (DefaultUserEntityPasswordFormat == UserEntityPasswordFormat.SHA256)
            {
                password = AdvancedEncryptionManager.HashPassword(password);
            }

            passwordSalt = null;
        }

        #endregion

        #region Create and update

        /// <summary>
        /// Creates a contained database USER on the given connection with no transaction.
        /// </summary>
        private void CreateContainedUser(string userName, string password, bool integratedSecurity, IDbConnection dbConnection, List<string> failedCommands)
        {
            CreateSQLLoginOrUser(true, userName, password, integratedSecurity, dbConnection, null, failedCommands);
        }

        /// <summary>
        /// Only valid for contained users; with contained false it logs and does nothing. Otherwise
        /// it runs CREATE USER ... FROM EXTERNAL PROVIDER for the bracketed name.
        /// </summary>
        private void CreateFromExternalProvider(bool contained, string userName, IDbConnection dbConnection, IDbTransaction dbTransaction = null, List<string> failedCommands = null)
        {
            if (!contained)
            {
                LogManager.LogSilentError("Parameter value not supported, CreateFromExternalProvider called with Contained=false");
                return;
            }

            var statement = string.Format("CREATE USER [{0}] FROM EXTERNAL PROVIDER;", EscapeForSQLStatement(userName));
            ExecuteNonQueryWithFailedCommands(statement, dbConnection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Builds CREATE USER (contained) or CREATE LOGIN, FROM WINDOWS for integrated security or
        /// WITH PASSWORD otherwise, and runs it on the given connection or transaction through
        /// ExecuteNonQueryWithFailedCommands.
        /// </summary>
        private void CreateSQLLoginOrUser(bool contained, string userName, string password, bool integratedSecurity, IDbConnection dbConnection, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            var command = contained ? "USER" : "LOGIN";
            if (integratedSecurity)
            {
                command = string.Format("CREATE {0} [{1}] FROM WINDOWS;", command, EscapeForSQLStatement(userName));
            }
            else
            {
                // Quotes in the password are doubled; a null password formats as an empty literal,
                // PASSWORD = ''.
                command = string.Format("CREATE {0} [{1}] WITH PASSWORD = '{2}';", command, EscapeForSQLStatement(userName), password?.Replace("'", "''"));
            }

            ExecuteNonQueryWithFailedCommands(command, dbConnection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Saves a user on a non-Azure server in one database transaction: creates the login and
        /// database user when needed, upserts account, security, role and profile rows, applies
        /// permissions and group links, and stores the hash for application users. Master-level
        /// rights follow the commit. Returns Create when UpsertUserAccount reports a password to
        /// save, Update otherwise, and Cancel for missing custom data or a missing password.
        /// </summary>
        private SaveDataRowResult DoSaveUserInfo(UserEntity user, bool editMode, string password, SaveUserInfoAdvancedCustomData customData, Guid[] userGroupInfos)
        {
            if (customData == null)
                return SaveDataRowResult.Cancel;

            var isRDMS = IsRDMSMode;

            // True for application (ServerUserType.None) users, which have no server login; it
            // gates the password write and skips principal creation and permission work.
            var loginAlreadyExists = user.UserSecurity.ServerUserType == ServerUserType.None;

            // A duplicate login email stops the save after a message and returns Update, with
            // nothing written.
            if (IsLoginEmailSupported)
            {
                if(IsLoginEmailAlreadyInUsed(user.UserSecurity.ID.ToString(), user.UserSecurity.LoginEmail))
                {
                    UIService.ShowMessage(Properties.MsgResources.UnableToSaveUserDuplicateLoginEmail);
                    return SaveDataRowResult.Update;
                }
            }
            
            
            var failedCommands = new List<string>();

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                IDbTransaction dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var userName = user.UserSecurity.Name;
                    var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();

                    // "sa", in any case, is never created or linked here, and is marked
                    // administrator instead.
                    var IsSQLAdmin = userName.Equals("sa", StringComparison.InvariantCultureIgnoreCase);
                    // Login creation is skipped for application users, edits, sources with
                    // DisableSqlUserManagement, and names LoginExists finds; LoginExists is
                    // queried only when all earlier terms are false.
                    var loginExists = loginAlreadyExists || editMode || securityObject.DisableSqlUserManagement || LoginExists(securityObject.ContainedDatabaseUser, userName, dbTransaction);
                    if (!IsSQLAdmin && !loginExists)
                    {
                        if (customData.CreateLogin)
                        {
                            if (string.IsNullOrEmpty(password) && !customData.IntegratedSecurity)
                            {
                                UIService.ShowValidationMessage(Properties.MsgResources.UnableToAddTheUserNoPasswordSpecified);
                                return SaveDataRowResult.Cancel;
                            }
                            else
                            {
                                // Runs with a null connection on the open transaction, so the
                                // CREATE is part of this save.
                                CreateSQLLoginOrUser(securityObject.ContainedDatabaseUser, userName, password, customData.IntegratedSecurity, null, dbTransaction, failedCommands);
                            }
                        }
                    }

                    // A new database user is created for the login; an existing one that
                    // UserLinked can't match to a login of that name is remapped with ALTER USER
                    // ... WITH LOGIN.
                    var userExists = loginAlreadyExists || IsSQLAdmin || securityObject.DisableSqlUserManagement || UserExists(userName, dbTransaction);
                    if (!IsSQLAdmin && customData.CreateLogin && !securityObject.DisableSqlUserManagement)
                    {
                        if (!userExists)
                        {
                            LinkLoginAndUser(userName, null, dbTransaction, failedCommands);
                        }
                        else if (!UserLinked(userName, dbTransaction))
                        {
                            RelinkLoginAndUser(userName, dbTransaction, failedCommands);
                        }
                    }

                    // Set before UpsertUserSecurity below, so the administrator flag is written
                    // with the rest of the row.
                    if (IsSQLAdmin)
                    {
                        user.UserSecurity.IsAdministrator = true;
                    }

                    if (!userExists && isRDMS)
                    {
                        if (user.UserSecurity.ServerUserType == ServerUserType.ADDomainUser)
                            UpdateDomainUserInfo(userName, user);
                    }


                    // Its result decides both whether the password is written and whether Create
                    // or Update is returned.
                    var savePassword = UpsertUserAccount(user, dbTransaction);

                    UpsertUserSecurity(user, dbTransaction);
                    if (IsUserRoleSupported)
                        UpdateUserRole(user, dbTransaction);
                    if (IsUserProfileSupported)
                        UpsertUserProfile(user, dbTransaction);

                    //Only assign SQL permissions for SQL Server login user
                    if (!isRDMS && !loginAlreadyExists && !securityObject.DisableSqlUserManagement)
                    {
                        SetSecurity(user, dbTransaction, failedCommands);
                    }

                    //Save the group right in the database
                    SaveUserInfoGroups(user, userGroupInfos, dbTransaction);

                    //the password is saved in the client side and not using the stored proc to avoid sending the password to the server (it should be encoded, but who knows)
                    //we update the password after creating the login since to set the UserMustChangePasswordAtNextLogon we must have specify a password (SQL Server requirement when creating the flag)
                    if (savePassword && loginAlreadyExists)
                    {
                        SavePassword(user, password, dbTransaction);
                    }

                    // Master-level rights use their own connection, so they run only after this
                    // commit and are not undone if they fail.
                    dbTransaction.Commit();

                    if (!isRDMS && !loginAlreadyExists && !securityObject.DisableSqlUserManagement)
                        SetMasterSecurity(user, failedCommands);

                    ShowFailedCommandsWarning(failedCommands);

                    // Shown when a password was given, CreateLogin was requested and the login
                    // counted as existing, which includes application users and edits.
                    if (password != null && loginExists && customData.CreateLogin)
                        UIService.ShowMessage(Properties.MsgResources.ThePasswordCantBeSetLoginAlreadyExistsButCreated);

                    if (!savePassword)
                        return SaveDataRowResult.Update;

                    return SaveDataRowResult.Create;
                }
                catch (Exception ex)
                {
                    // Any failure inside is handed to ProcessUnableToSaveUserInfo with the
                    // transaction and collected failures, and its result is returned.
                    return ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                }
            }
        }

        /// <summary>
        /// SQL Azure path, in separate steps on separate connections: check the login, create it if
        /// needed, check and create the database user, then write rows and permissions in one
        /// transaction through SaveUserInfoInDatabase. The finally block passes the collected
        /// failed commands to ShowFailedCommandsWarning however the method exits.
        /// </summary>
        private SaveDataRowResult DoSaveUserInfoForSqlAzure(UserEntity user, bool editMode, string password, SaveUserInfoAdvancedCustomData customData, Guid[] userGroupInfos)
        {
            var failedCommands = new List<string>();

            try
            {
                if (customData == null)
                    return SaveDataRowResult.Cancel;

                var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
                // Login work is skipped unless CreateLogin is set, and also for AD groups,
                // application users, contained users and sources with DisableSqlUserManagement.
                var loginExists = !customData.CreateLogin || user.UserSecurity.ServerUserType == ServerUserType.ADGroupUser || user.UserSecurity.ServerUserType == ServerUserType.None || securityObject.ContainedDatabaseUser || securityObject.DisableSqlUserManagement;
                // The database user is taken as existing for application users and sources with
                // DisableSqlUserManagement; otherwise UserExists decides below.
                var userExists = securityObject.DisableSqlUserManagement || user.UserSecurity.ServerUserType == ServerUserType.None;

                var formattedSQLUserName = GetFormatedSQLUserName(user, securityObject);

                if (!loginExists)
                {
                    // MasterConnectionString keeps the configured catalog when
                    // ContainedDatabaseUser is true and switches to master otherwise.
                    using (var masterConnection = DataSource.CreateDbConnection(MasterConnectionString(securityObject.ContainedDatabaseUser)))
                    {
                        DataSource.OpenConnection(masterConnection);
                        var masterTransaction = masterConnection.BeginTransaction();
                        try
                        {
                            loginExists = editMode || LoginExists(securityObject.ContainedDatabaseUser, formattedSQLUserName, masterTransaction);

                            masterTransaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            return ProcessUnableToSaveUserInfo(masterTransaction, ex, failedCommands);
                        }
                    }
                }

                // A missing password is refused unless integrated security is chosen.
                if (!loginExists && customData.CreateLogin)
                {
                    if (string.IsNullOrEmpty(password) && !customData.IntegratedSecurity)
                    {
                        UIService.ShowValidationMessage(Properties.MsgResources.UnableToAddTheUserNoPasswordSpecified);
                        return SaveDataRowResult.Cancel;
                    }
                    else
                    {
                        using (var masterConnection = DataSource.CreateDbConnection(MasterConnectionString(securityObject.ContainedDatabaseUser)))
                        {
                            DataSource.OpenConnection(masterConnection);

                            // Runs on the master connection outside any transaction, so a later
                            // failure does not undo it.
                            CreateSQLLoginOrUser(securityObject.ContainedDatabaseUser, formattedSQLUserName, password, false, masterConnection, null, failedCommands);
                        }
                    }
                }

                // Checked on a connection to the repository database, where the user must exist.
                if (!userExists)
                {
                    using (var dbConnection = DataSource.CreateDbConnection())
                    {
                        DataSource.OpenConnection(dbConnection);

                        var dbTransaction = dbConnection.BeginTransaction();
                        try
                        {
                            userExists = UserExists(formattedSQLUserName, dbTransaction);

                            dbTransaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            return ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                        }
                    }
                }

                if (!userExists)
                {
                    // Uses the data source's own connection string, so the user is created in the
                    // repository database.
                    using (var masterConnection = DataSource.CreateDbConnection())
                    {
                        DataSource.OpenConnection(masterConnection);

                        if (user.UserSecurity.ServerUserType == ServerUserType.ADGroupUser)
                        {
                            CreateFromExternalProvider(securityObject.ContainedDatabaseUser, formattedSQLUserName, masterConnection, failedCommands: failedCommands);
                        }
                        else if (securityObject.ContainedDatabaseUser)
                        {
                            // Reset so SaveUserInfoInDatabase doesn't warn that the password
                            // wasn't set, since the contained user is created with it here.
                            loginExists = false;
                            CreateContainedUser(formattedSQLUserName, password, customData.IntegratedSecurity, masterConnection, failedCommands);
                        }
                        else if (customData.CreateLogin)
                        {
                            LinkLoginAndUser(formattedSQLUserName, masterConnection, failedCommands: failedCommands);
                        }
                    }
                }

                using (var dbConnection = DataSource.CreateDbConnection())
                {
                    DataSource.OpenConnection(dbConnection);

                    var dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        // SaveUserInfoInDatabase commits dbTransaction itself and then applies
                        // master-level rights.
                        return SaveUserInfoInDatabase(user, loginExists, password, dbTransaction, userGroupInfos, failedCommands);
                    }
                    catch (Exception ex)
                    {
                        return ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                    }
                }
            }
            finally
            {
                ShowFailedCommandsWarning(failedCommands);
            }
        }

        /// <summary>
        /// Builds the same statement for dbo.Connections and dbo.Attachment: REVOKE when allow is
        /// true, which removes any earlier table-level DENY so the database-wide grant applies, and
        /// DENY when false. Example: false, "DELETE", "u1" gives DENY DELETE ON dbo.Connections TO
        /// [u1]; then the same for dbo.Attachment.
        /// </summary>
        private string GetDenyRevokeStatement(bool allow, string action, string userName)
        {
            return string.Format("{0} {1} ON dbo.Connections TO [{2}];\n"
                                 + "{0} {1} ON dbo.Attachment TO [{2}];", allow ? "REVOKE" : "DENY", action, EscapeForSQLStatement(userName));
        }

        /// <summary>
        /// SUSER_NAME() returns the login of the data source's connection; errors are logged at
        /// debug level and give null.
        /// </summary>
        private string GetIntegratedUser()
        {
            try
            {
                return DataSource.ExecuteScalar<string>("SELECT SUSER_NAME()");
            }
            catch(Exception ex)
            {
                LogManager.LogDebug(ex);
            }
            return null;
        }

        /// <summary>
        /// INSERT on the two tables is left to the database-wide grant for users who can add or are
        /// administrators, and denied to everyone else.
        /// </summary>
        private void GrantAdd(UserEntity user, IDbTransaction dbTransaction, string userName, List<string> failedCommands)
        {
            var commandText = GetDenyRevokeStatement(user.UserSecurity.CanAdd || user.UserSecurity.IsAdministrator, "INSERT", userName);
            ExecuteNonQueryWithFailedCommands(commandText, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// CONNECT lets the database user open a session in this database.
        /// </summary>
        private void GrantConnect(IDbTransaction dbTransaction, string userName, List<string> failedCommands)
        {
            var statement = "GRANT CONNECT TO [" + EscapeForSQLStatement(userName) + "];";
            ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Adds administrators to db_owner, or drops others, with ALTER ROLE. If that fails, it
        /// tries sp_addrolemember or sp_droprolemember for dbmanager and loginmanager on a
        /// connection from MasterConnectionString. When both fail, the ALTER ROLE text is logged
        /// with both errors and added to failedCommands.
        /// </summary>
        private void GrantDBRoles(UserEntity user, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            var formattedUserName = GetFormatedSQLUserName(user, securityObject);
            var statement = $"ALTER ROLE [db_owner] {(user.UserSecurity.IsAdministrator ? "ADD" : "DROP")} MEMBER [{EscapeForSQLStatement(formattedUserName)}];";
            try
            {
                DataSource.ExecuteNonQuery(statement, dbTransaction);
            }
            catch (Exception ex1)
            {
                // The name sits in single quotes here, so quotes are doubled instead of ']'.
                var templateCustomRoles = "EXEC {0} 'dbmanager', '{1}';\n"
                                      + "EXEC {0} 'loginmanager', '{1}';";
                templateCustomRoles = String.Format(templateCustomRoles,
                    user.UserSecurity.IsAdministrator ? "sp_addrolemember" : "sp_droprolemember",
                    formattedUserName.Replace("'", "''"));
                using (var masterConnection = DataSource.CreateDbConnection(MasterConnectionString(securityObject.ContainedDatabaseUser)))
                {
                    DataSource.OpenConnection(masterConnection);
                    try
                    {
                        DataSource.ExecuteNonQuery(templateCustomRoles, masterConnection);
                    }
                    catch (Exception ex2)
                    {
                        LogManager.LogDebug($"Assigning db role failed: {statement}{Environment.NewLine}{ex1.Message}{Environment.NewLine}----{Environment.NewLine}{ex2.Message}");
                        failedCommands?.Add(statement);
                    }
                }
            }
        }

        /// <summary>
        /// Delete rights follow CanDelete or the administrator flag; the second statement adds a
        /// narrow UPDATE grant for users who may delete but not edit.
        /// </summary>
        private void GrantDelete(UserEntity user, IDbTransaction dbTransaction, string userName, List<string> failedCommands)
        {
            var allow = user.UserSecurity.CanDelete || user.UserSecurity.IsAdministrator;
            //we must use the DENY for table connections because if any View have the Alter then the DENY must be used otherwise the view cannot be created.
            var commandText = GetDenyRevokeStatement(allow, "delete", userName);
            ExecuteNonQueryWithFailedCommands(commandText, null, dbTransaction, failedCommands);

            // Example: CanDelete true, CanEdit false, not admin: GRANT on the three Modified
            // columns; with CanEdit or admin it is REVOKE, since GrantEdit already leaves table
            // UPDATE to the broad grant.
            allow = allow && !user.UserSecurity.CanEdit && !user.UserSecurity.IsAdministrator;
            //the delete empty connection proc execute automaticall the ModifiedDate, ModifiedUsername and ModifiedLoggedUserName when a Connection is deleted
            commandText = "{0} UPDATE ON dbo.Connections (ModifiedDate, ModifiedUsername, ModifiedLoggedUserName) TO [{1}];";
            commandText = String.Format(commandText, allow ? "GRANT" : "REVOKE", EscapeForSQLStatement(userName));
            ExecuteNonQueryWithFailedCommands(commandText, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// UPDATE on the two tables follows CanEdit or the administrator flag.
        /// </summary>
        private void GrantEdit(UserEntity user, IDbTransaction dbTransaction, string userName, List<string> failedCommands)
        {
            var commandText = GetDenyRevokeStatement(user.UserSecurity.CanEdit || user.UserSecurity.IsAdministrator, "UPDATE", userName);
            ExecuteNonQueryWithFailedCommands(commandText, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Database-wide SELECT, INSERT, DELETE and UPDATE; the table-level DENY statements that
        /// SetSecurity runs next narrow this, since DENY wins over GRANT.
        /// </summary>
        private void GrantReadWrite(IDbTransaction dbTransaction, string userName, List<string> failedCommands)
        {
            var statement = "GRANT SELECT, INSERT, DELETE, UPDATE TO [" + EscapeForSQLStatement(userName) + "];";
            ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Administrators get ALTER ANY USER and have table-level permissions on the security
        /// tables revoked, so the database-wide grants apply. Other users lose ALTER ANY USER and
        /// are denied changes to those tables, except UPDATE on the two cache ID columns of
        /// DatabaseInfo.
        /// </summary>
        private void GrantSecurityTables(UserEntity user, IDbTransaction dbTransaction, string userName, List<string> failedCommands)
        {
            var commandText = user.UserSecurity.IsAdministrator
                ? "GRANT ALTER ANY USER TO [{0}];\n"
                  + "REVOKE INSERT, UPDATE, DELETE ON dbo.GroupInfo TO [{0}];\n"
                  + "REVOKE INSERT, UPDATE, DELETE ON dbo.UserGroupInfo TO [{0}];\n"
                  + "REVOKE INSERT, UPDATE, DELETE ON dbo.DatabaseInfo TO [{0}];\n"
                  + "REVOKE INSERT, UPDATE, DELETE ON dbo.UserSecurity TO [{0}];"
                : "REVOKE ALTER ANY USER TO [{0}];\n"
                  + "DENY INSERT, UPDATE, DELETE ON dbo.GroupInfo TO [{0}];\n"
                  + "DENY INSERT, UPDATE, DELETE ON dbo.UserGroupInfo TO [{0}];\n"
                  + "DENY INSERT, UPDATE, DELETE ON dbo.DatabaseInfo TO [{0}]\n"
                  + "GRANT UPDATE ON dbo.DatabaseInfo (ConnectionCacheID, IntelligentCacheID) TO [{0}];\n"
                  + "DENY INSERT, UPDATE, DELETE ON dbo.UserSecurity TO [{0}];";

            commandText = string.Format(commandText, EscapeForSQLStatement(userName));
            ExecuteNonQueryWithFailedCommands(commandText, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Grants VIEW SERVER STATE, or VIEW DATABASE STATE on SQL Azure, on the given connection;
        /// administrators get it WITH GRANT OPTION. Example for non-admin "u1" on-premises: REVOKE
        /// VIEW SERVER STATE TO [u1] CASCADE; then GRANT VIEW SERVER STATE TO [u1];.
        /// </summary>
        private void GrantViewState(UserEntity user, IDbConnection masterConnection, List<string> failedCommands)
        {
            var escapedUsername = EscapeForSQLStatement(GetFormatedSQLUserName(user));
            string commandText;
            
            // The CASCADE revoke first removes a grant option left by an earlier administrator
            // save, along with what was granted onward through it.
            if (!user.UserSecurity.IsAdministrator)
            {
                commandText = string.Format("{0} VIEW {3} STATE TO [{1}]{2};",
                    "REVOKE", escapedUsername, " CASCADE", (IsSqlAzure ? "DATABASE" : "SERVER"));
                ExecuteNonQueryWithFailedCommands(commandText, masterConnection, null, failedCommands);
            }
            
            commandText = string.Format("{0} VIEW {3} STATE TO [{1}]{2};",
                "GRANT", escapedUsername, user.UserSecurity.IsAdministrator ? " WITH GRANT OPTION" : string.Empty, (IsSqlAzure ? "DATABASE" : "SERVER"));
            ExecuteNonQueryWithFailedCommands(commandText, masterConnection, null, failedCommands);
        }

        /// <summary>
        /// CREATE USER x FOR LOGIN x, so the database user gets the same name as its login.
        /// </summary>
        private void LinkLoginAndUser(string userName, IDbConnection dbConnection, IDbTransaction dbTransaction = null, List<string> failedCommands = null)
        {
            var statement = string.Format("CREATE USER [{0}] FOR LOGIN [{0}];", EscapeForSQLStatement(userName));
            ExecuteNonQueryWithFailedCommands(statement, dbConnection, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Fills both connection caches from one query on this session's row. Returns true even
        /// when no row comes back, leaving the caches null so a later read queries again; a null
        /// reader returns false without touching the caches; an exception stores empty and false
        /// and returns false.
        /// </summary>
        private bool LoadConnectionInformation()
        {
            try
            {
                using (var dbConnection = DataSource.CreateDbConnection())
                {
                    DataSource.OpenConnection(dbConnection);

                    // @@SPID restricts the row to the session of the connection just opened.
                    using (var reader = DataSource.ExecuteReader(@"select net_transport as Protocol, cast(encrypt_option as bit) as Encrypted from sys.dm_exec_connections where session_id = @@SPID;", dbConnection))
                    {
                        if (reader == null) return false;

                        if (reader.Read())
                        {
                            cachedConnectionProtocol = reader.GetString(0);
                            cachedIsSecureConnection = !reader.IsDBNull(1) && reader.GetBoolean(1);
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                cachedConnectionProtocol = string.Empty;
                cachedIsSecureConnection = false;
                LogManager.LogDebug(ex);
            }

            return false;
        }

        /// <summary>
        /// Contained users need no login, so true comes back without a query. Otherwise the same
        /// EXISTS test is tried against several catalog views in turn, and the first that runs and
        /// finds the name returns true. If any query ran and found nothing the answer is false;
        /// only when every query failed are all errors logged and the first rethrown.
        /// </summary>
        private bool LoginExists(bool contained, string userName, IDbTransaction dbTransaction)
        {
            if (contained)
                return true;

            // type N'S' limits the first view to SQL logins; the later ones look the name up in
            // the sql_logins and syslogins views.
            string[] sqlQueryList =
            {
                "If EXISTS (SELECT * FROM sys.server_principals where type = N'S' and name = ?)\n\t                    SELECT 1 AS Result\n                    ELSE \n\t                    SELECT 0 AS Result",
                "If EXISTS (SELECT * FROM sys.sql_logins WHERE name = ?)\n\t                    SELECT 1 AS Result\n                    ELSE \n\t                    SELECT 0 AS Result",
                "If EXISTS (SELECT * FROM sys.syslogins WHERE name = ?)\n\t                    SELECT 1 AS Result\n                    ELSE \n\t                    SELECT 0 AS Result",
                "If EXISTS (SELECT * FROM dbo.syslogins WHERE name = ?)\n\t                    SELECT 1 AS Result\n                    ELSE \n\t                    SELECT 0 AS Result",
                "If EXISTS (SELECT * FROM master.dbo.syslogins WHERE name = ?)\n\t                    SELECT 1 AS Result\n                    ELSE \n\t                    SELECT 0 AS Result"
            };
            // SQL Azure skips the sys.server_principals query.
            if (IsSqlAzure)
                sqlQueryList = sqlQueryList.Skip(1).ToArray();

            var exList = new List<Exception>();
            var isEmptyResult = false;
            foreach (var sqlQuery in sqlQueryList)
            {
                try
                {
                    var loginParam = new[] { DataSource.CreateParameter("@name", userName) };
                    if (Convert.ToBoolean(DataSource.ExecuteScalar(sqlQuery, dbTransaction, loginParam)))
                        return true;

                    // Errors from other queries are ignored once any query has run cleanly.
                    isEmptyResult = true;
                }
                catch(Exception ex)
                {
                    exList.Add(ex);
                }
            }

            if (isEmptyResult)
                return false;

            if (exList.Any())
            {
                exList.ForEach(ex =>
                {
                    LogManager.LogSilentError(ex);
                });
                
                throw exList.First();
            }
                
            return false;
        }

        /// <summary>
        /// Decides whether DeleteUser drops the server login: never in RDMS mode or for contained,
        /// application or AD group users. An explicit DeleteSQLLogin value wins; otherwise, when
        /// the login exists in master, the user is asked.
        /// </summary>
        private bool MustDeleteLogin(UserEntity user)
        {
            if (IsRDMSMode)
                return false;

            var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();

            if (securityObject.ContainedDatabaseUser)
                return false;

            if (user.UserSecurity.ServerUserType == ServerUserType.None)
                return false;

            if (user.UserSecurity.ServerUserType == ServerUserType.ADGroupUser)
                return false;

            if (user.UserSecurity.DeleteSQLLogin != DefaultBoolean.Default)
                return (user.UserSecurity.DeleteSQLLogin == DefaultBoolean.True);

            using (var masterConnection = DataSource.CreateDbConnection(MasterConnectionString(false)))
            {
                DataSource.OpenConnection(masterConnection);

                // The transaction only wraps the lookup and is rolled back in the finally block,
                // since nothing is written.
                var dbTransaction = masterConnection.BeginTransaction();
                try
                {
                    if (!LoginExists(securityObject.ContainedDatabaseUser, user.UserSecurity.Name, dbTransaction))
                    {
                        return false;
                    }
                }
                finally
                {
                    dbTransaction.Rollback();
                }

                // The answer to the confirmation becomes the result; the question is asked only
                // when the login was found.
                return UIService.ShowConfirmationMessage(string.Format(Properties.MsgResources.ASqlServerLoginExistsForThisUserDoWantTodeleteSqlLoginX, user.UserSecurity.Name), false, MessageBoxIcon.Question);
            }
        }

        /// <summary>
        /// Does nothing unless the connection is open; the statement runs in its own transaction,
        /// committed at once.
        /// </summary>
        private void RelinkLoginAndUser(string userName, IDbConnection dbConnection, List<string> failedCommands = null)
        {
            if (dbConnection == null) return;
            if (dbConnection.State != ConnectionState.Open) return;

            var dbTransaction = dbConnection.BeginTransaction();
            RelinkLoginAndUser(userName, dbTransaction, failedCommands);
            dbTransaction.Commit();
        }

        /// <summary>
        /// ALTER USER x WITH LOGIN = x remaps the existing database user to the login of the same
        /// name.
        /// </summary>
        private void RelinkLoginAndUser(string userName, IDbTransaction dbTransaction, List<string> failedCommands = null)
        {
            var statement = string.Format("ALTER USER [{0}] WITH LOGIN = [{0}];", EscapeForSQLStatement(userName));
            ExecuteNonQueryWithFailedCommands(statement, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Writes account, security and profile rows, permissions and group links in the caller's
        /// transaction, then commits it. Master-level rights follow for non-contained users. No
        /// role update or password write happens here; Create is returned when UpsertUserAccount
        /// reports true.
        /// </summary>
        private SaveDataRowResult SaveUserInfoInDatabase(UserEntity user, bool loginExists, string password, IDbTransaction dbTransaction, Guid[] userGroupInfos, List<string> failedCommands)
        {
            var result = UpsertUserAccount(user, dbTransaction) ? SaveDataRowResult.Create : SaveDataRowResult.Update;

            UpsertUserSecurity(user, dbTransaction);
            UpsertUserProfile(user, dbTransaction);
            SetSecurity(user, dbTransaction, failedCommands);
            //Save the group right in the database
            SaveUserInfoGroups(user, userGroupInfos, dbTransaction);
            dbTransaction.Commit();

            // Warns only for users with a server principal, when a password was given and the
            // login already existed.
            if (!string.IsNullOrEmpty(password) && loginExists && user.UserSecurity.ServerUserType != ServerUserType.None)
                UIService.ShowMessage(Properties.MsgResources.ThePasswordCantBeSetBecauseLoginAlreadyExistsButCreated);

            var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            // Contained users have no login, so server-level rights are skipped.
            if (!securityObject.ContainedDatabaseUser) 
                SetMasterSecurity(user, failedCommands);

            return result;
        }

        /// <summary>
        /// Applies server-level rights on a master connection for SQL-authenticated, non-contained
        /// users. It skips null users, AD groups, application users, RDMS mode, empty names, and
        /// "sa" outside SQL Azure. After making sure a user exists in master, it sets ALTER ANY
        /// USER, then VIEW SERVER STATE and ALTER ANY LOGIN on-premises, or dbmanager and
        /// loginmanager rights and membership on SQL Azure.
        /// </summary>
        private void SetMasterSecurity(UserEntity user, List<string> failedCommands)
        {
            if (user == null)
                return;

            if (user.UserSecurity.ServerUserType == ServerUserType.ADGroupUser)
                return;

            if (user.UserSecurity.ServerUserType == ServerUserType.None)
                return;

            if (IsRDMSMode)
                return;

            if (string.IsNullOrEmpty(user.UserSecurity.Name))
                return;

            // The name check ignores case.
            if (user.UserSecurity.Name.ToLower() == "sa" && !IsSqlAzure)
                return;

            var securityObject = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            if (securityObject.ContainedDatabaseUser)
                return;

            using (var masterConnection = DataSource.CreateDbConnection(MasterConnectionString()))
            {
                DataSource.OpenConnection(masterConnection);

                var formattedSQLUserName = GetFormatedSQLUserName(user);
                // With a null transaction UserExists runs on the master connection, so this checks
                // for a user in master.
                if (!UserExists(formattedSQLUserName, null, masterConnection))
                {
                    LinkLoginAndUser(formattedSQLUserName, masterConnection, failedCommands: failedCommands);
                }

                // Administrators get WITH GRANT OPTION; others get REVOKE ... CASCADE, which also
                // removes what they granted onward.
                var commandText = string.Format("{0} ALTER ANY USER TO [{1}]{2};",
                    user.UserSecurity.IsAdministrator ? "GRANT" : "REVOKE", EscapeForSQLStatement(formattedSQLUserName),
                    user.UserSecurity.IsAdministrator ? " WITH GRANT OPTION" : " CASCADE");
                ExecuteNonQueryWithFailedCommands(commandText, masterConnection, null, failedCommands);

                if (!IsSqlAzure)
                {
                    GrantViewState(user, masterConnection, failedCommands);
                }

                if (IsSqlAzure)
                {
                    // Placeholder {1} is the escaped name and {3} carries the WITH GRANT OPTION or
                    // CASCADE suffix.
                    commandText = string.Format("{0} ALTER ON ROLE::dbmanager TO [{1}]{3};\n" +
                                                "{0} ALTER ON ROLE::loginmanager TO [{1}]{3};",
                                                user.UserSecurity.IsAdministrator ? "GRANT" : "REVOKE", 
                                                EscapeForSQLStatement(StringUtils.NullToEmpty(formattedSQLUserName)), 
                                                string.Empty,
                                                user.UserSecurity.IsAdministrator ? " WITH GRANT OPTION" : " CASCADE");

                    ExecuteNonQueryWithFailedCommands(commandText, masterConnection, null, failedCommands);

                    // Membership in dbmanager and loginmanager follows the administrator flag, in
                    // addition to the ALTER rights above.
                    commandText = string.Format("ALTER ROLE [dbmanager] {0} MEMBER [{1}];\n" +
                                                "ALTER ROLE [loginmanager] {0} MEMBER [{1}];",
                                                user.UserSecurity.IsAdministrator ? "ADD" : "DROP", 
                                                EscapeForSQLStatement(StringUtils.NullToEmpty(formattedSQLUserName)));
                    ExecuteNonQueryWithFailedCommands(commandText, masterConnection, null, failedCommands);
                }
                else
                {
                    // On-premises, login management rights follow the administrator flag the same
                    // way.
                    commandText = string.Format("{0} ALTER ANY LOGIN TO [{1}]{2};",
                                                user.UserSecurity.IsAdministrator ? "GRANT" : "REVOKE", 
                                                EscapeForSQLStatement(formattedSQLUserName),
                                                user.UserSecurity.IsAdministrator ? " WITH GRANT OPTION" : " CASCADE");
                    // no ways to assign db owner to login in sql server, db owner is linked to the user
                    
                    ExecuteNonQueryWithFailedCommands(commandText, masterConnection, null, failedCommands);
                }
            }
        }

        /// <summary>
        /// Applies database-level permissions only when the user exists as a database principal:
        /// CONNECT, the db_owner role, the broad read and write grant, then per-table REVOKE or
        /// DENY statements for add, edit, delete and the security tables.
        /// </summary>
        private void SetSecurity(UserEntity user, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            var formattedSQLUserName = GetFormatedSQLUserName(user);
            // Application users and principals not yet created return here with no permission
            // change.
            if (!UserExists(formattedSQLUserName, dbTransaction))
                return;

            GrantConnect(dbTransaction, formattedSQLUserName, failedCommands);
            GrantDBRoles(user, dbTransaction, failedCommands);
            GrantReadWrite(dbTransaction, formattedSQLUserName, failedCommands);
            GrantAdd(user, dbTransaction, formattedSQLUserName, failedCommands);
            GrantEdit(user, dbTransaction, formattedSQLUserName, failedCommands);
            GrantDelete(user, dbTransaction, formattedSQLUserName, failedCommands);
            GrantSecurityTables(user, dbTransaction, formattedSQLUserName, failedCommands);

        }

        /// <summary>
        /// Checks sys.database_principals for a SQL user ('S'), Windows user ('U') or external user
        /// ('E') with this name, in whichever database the connection points at.
        /// </summary>
        private bool UserExists(string userName, IDbTransaction dbTransaction, IDbConnection dbConnection = null)
        {
            var statementParameters = new[] { DataSource.CreateParameter("@UserName", userName) };

            // The ? marker is bound from the @UserName parameter.
            const string sqlExistsStatement =
                "\n" +
                "if exists (select name from sys.database_principals where type in ('S', 'U', 'E') and name = ?)\n" +
                "\tselect 1\n" +
                "else \n" +
                "\tselect 0\n";

            // With a transaction the query runs on it; otherwise on dbConnection, as
            // SetMasterSecurity does for master.
            return (dbTransaction != null) ?
                Convert.ToBoolean(DataSource.ExecuteScalar(sqlExistsStatement, dbTransaction, statementParameters))
                : Convert.ToBoolean(DataSource.ExecuteScalar(sqlExistsStatement, dbConnection, statementParameters));
        }

        /// <summary>
        /// True when some database principal's SID maps through SUSER_SNAME to a login with this
        /// name, whatever that principal's own name is.
        /// </summary>
        private bool UserLinked(string userName, IDbTransaction dbTransaction)
        {
            var statementParameters = new[]
            {
                DataSource.CreateParameter("@LoginName", userName),
            };

            // Principals without a matching server login map to null and never match.
            const string sqlExistsStatement =
                "\n" +
                "if exists (select L.Login from (select u.name, suser_sname(u.sid) as Login from sys.database_principals as u) L where L.Login = ?)\n" +
                "\tselect 1\n" +
                "else \n" +
                "\tselect 0\n";

            return Convert.ToBoolean(DataSource.ExecuteScalar(sqlExistsStatement, dbTransaction, statementParameters));
        }

        #endregion
    }
}
