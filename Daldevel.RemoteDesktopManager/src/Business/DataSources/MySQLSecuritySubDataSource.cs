/*
 * Manages MySQL-backed user accounts, server logins, privileges and passwords for a connection
 * data source, and reports facts about the current connection. Deleting and saving users follow
 * one pattern: open a connection from the parent data source, run a sequence of repository-table
 * updates and MySQL account statements inside one transaction, then commit or roll back. Saving a
 * user may create a login with CREATE USER and then grant or revoke privileges through
 * SetSecurity. Statements that may fail without aborting the save are collected in a
 * failedCommands list and shown after the commit. Connection protocol, TLS state and the
 * administrator check are each queried once and then cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Reaches the server through DataSource, which is the Parent cast to
    /// MySQLConnectionDataSource; several members return false early when that cast yields null.
    /// </summary>
    public class MySQLSecuritySubDataSource : DatabaseSecuritySubDataSource
    {
        /// <summary>
        /// Gives the user at most three tries to enter the offline password, with the user name
        /// locked. Cancel returns false at once; each entered password is checked against the
        /// stored offline hash, and three failed checks also return false.
        /// </summary>
        internal override bool PromptOfflinePassword(SecurityInfo securityInfo)
        {
            for (int i = 0; i < 3; i++)
            {
                IMySQLLoginResult mysqlLoginResult = UIService.ShowMySQLLogin(securityInfo.OfflineUser, userNameChangeEnabled: false, defaultDatabase: DataSource.Database, credentialsOfflineWarning: true);
                if (mysqlLoginResult.Cancel) return false;
                if (ValidateOfflinePassword(securityInfo.OfflineHash, mysqlLoginResult.Password)) return true;
            }
            return false;
        }

        /// <summary>
        /// Null means not yet loaded. LoadConnectionInformation fills it with the SSL cipher name
        /// or the performance_schema CONNECTION_TYPE, or with an empty string when the query fails.
        /// </summary>
        private string cachedConnectionProtocol;

        /// <summary>
        /// Loads lazily on first read. The same LoadConnectionInformation call also fills
        /// cachedIsSecureConnection, so reading either property loads both.
        /// </summary>
        public override string ConnectionProtocol
        {
            get
            {
                if (cachedConnectionProtocol == null)
                {
                    if (!LoadConnectionInformation())
                        return string.Empty;
                }
                return cachedConnectionProtocol;
            }
        }

        /// <summary>
        /// Null until LoadConnectionInformation has run; afterwards it holds the secure-connection
        /// result that goes with cachedConnectionProtocol.
        /// </summary>
        private bool? cachedIsSecureConnection;

        public override bool IsConnectionSecured
        {
            get
            {
                if (!cachedIsSecureConnection.HasValue)
                {
                    if (!LoadConnectionInformation())
                        return false;
                }
                return cachedIsSecureConnection.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Falls back to the environment user name when there is no MySQL parent. With integrated
        /// security it returns the current Windows user name instead of the connection user name.
        /// </summary>
        public override string CurrentLoggedUserName
        {
            get
            {
                var dataSource = DataSource;

                if (dataSource == null) return Environment.UserName;

                var userName = dataSource.ConnectionUserName;

                if (string.IsNullOrEmpty(userName))
                {
                    var connectionString = dataSource.ConnectionString;
                    userName = dataSource.ConnectionUserName;
                }

                if (dataSource.IntegratedSecurity)
                {
                    return SecurityManager.CurrentWindowsUserName;
                }

                return userName;
            }
        }

        /// <summary>
        /// The format written into UserAccount.PasswordFormat; since it is Hashed, EncryptPassword
        /// hashes every non-empty password.
        /// </summary>
        public UserEntityPasswordFormat DefaultUserEntityPasswordFormat => UserEntityPasswordFormat.Hashed;

        public override bool IsAdministratorChangePasswordAllowed => true;

        /// <summary>
        /// False when offline, when password changes are disabled globally, when there is no MySQL
        /// parent, or when the connection user is empty or is root in any letter case.
        /// </summary>
        public override bool IsChangePasswordAllowed
        {
            get
            {
                if (OfflineManager.IsOffline) return false;
                if (!SecurityManager.IsChangePasswordAllowed) return false;
                var dataSource = DataSource;
                if (dataSource == null) return false;

                return !string.IsNullOrEmpty(dataSource.ConnectionUserName) && dataSource.ConnectionUserName.ToLower() != "root";
            }
        }

        public override bool IsConnectionUserOverrideSupported => true;

        public override bool IsCreateDatabaseLoginSupported => true;

        public override bool IsCustomRoleSupported => true;

        /// <summary>
        /// Equal to IsSystemAdministrator, which checks the MySQL SUPER privilege.
        /// </summary>
        public override bool IsDatabaseAdministrator => IsSystemAdministrator;

        public override bool IsGetRepositoryNameSupported => true;

        /// <summary>
        /// Offline password validation is offered only for non-integrated logins, because
        /// integrated logins have no password to hash.
        /// </summary>
        public override bool IsOfflinePasswordValidationSupported => !DataSource.IntegratedSecurity;

        public override bool IsOfflineTwoFactorSupported => true;

        public override bool IsPrivateVaultDatabaseSupported => true;

        public override bool IsPromptRefreshAllVaultsOnStartupSupported => true;

        public override bool IsRepositorySupported => true;

        public override bool IsRepositorySwitchSupported => IsRepositorySupported;

        public override bool IsSQLWindowsAuthenticationSupported => true;

        public override bool IsSupported => true;

        /// <summary>
        /// Checks the user name returned by CurrentLoggedUserName against mysql.user; the answer is
        /// cached in cachedIsSystemAdministrator.
        /// </summary>
        public override bool IsSystemAdministrator
        {
            get
            {
                return IsMySqlAdministrator(CurrentLoggedUserName);
            }
        }

        public override bool IsTlsOptionSupported => true;

        public override bool IsTransferRepositorySupported => IsRepositorySupported;

        public override bool IsUserAccountSupported => true;

        public override bool IsUserProfileJobTitleSupported => true;

        public override bool IsUserProfilePhoneNumbersSupported => true;

        public override bool IsUserProfileSupported => true;

        public override bool IsUserRoleSupported => true;

        public override bool IsUserTemplateSupported => true;

        public override bool IsWindowsAuthenticationSupported => true;

        /// <summary>
        /// The warning text is formatted with the localized name of the SQL login mode.
        /// </summary>
        public override string OfflinePasswordValidationWarning => string.Format(UIResources.lblPromptForCredentialsOfflineWarningSingle, LocalizationManager.GetEnumText(SqlServerLoginMode.Sql));

        /// <summary>
        /// Null when the parent is not a MySQLConnectionDataSource.
        /// </summary>
        private MySQLConnectionDataSource DataSource => Parent as MySQLConnectionDataSource;

        /// <summary>
        /// Caches the first successful administrator lookup for this instance. It stays null if the
        /// lookup threw an exception that was rethrown.
        /// </summary>
        private bool? cachedIsSystemAdministrator;

        /// <summary>
        /// Changes the connection user's own password after checking the old one. It compares
        /// oldPassword with the stored password, or with the session password when the source
        /// always prompts. It then runs the private ChangePassword without forceForUser, so the
        /// statement targets the connected account.
        /// </summary>
        public override bool ChangePassword(UserEntity userEntity, SecureString oldPassword, SecureString newPassword, out string message)
        {
            message = null;

            var dataSource = DataSource;

            if (dataSource == null) return false;

            if (userEntity is null)
            {
                userEntity = SecurityManager.GetCurrentLoggedInUser();
            }

            var password = dataSource.Password;
            // When the source always asks for a password, nothing is stored, so the comparison
            // uses the password typed for this session.
            if (dataSource.AlwaysAskForPassword)
            {
                password = dataSource.ConnectionPassword.FromSecureString();
            }

            // A wrong old password returns false with message left null.
            if (oldPassword.FromSecureString() != password)
            {
                return false;
            }

            if (!ChangePassword(userEntity, newPassword))
                return false;

            // The new password is persisted only if the data source keeps a stored password. The
            // connection password in memory is always updated, so later connections use it.
            if (!dataSource.AlwaysAskForPassword)
            {
                dataSource.Password = newPassword.FromSecureString();
            }

            OptionManager.SaveOptions(false);

            dataSource.ConnectionPassword = newPassword;

            return true;
        }

        /// <summary>
        /// Removes a user from the repository and, if a matching server login exists, drops that
        /// login, all on one transaction. Any failure other than the DROP USER rolls back, is
        /// logged and is shown to the user, and the method returns false.
        /// </summary>
        public override bool DeleteUser(UserEntity user)
        {
            bool integratedSecurity = false;
            // Integrated security is read from the user's serialized CustomSecurity; the login
            // name to drop depends on it.
            if (!string.IsNullOrEmpty(user.UserSecurity.CustomSecurity))
            {
                var customSecurity = SerializationManager.LoadObjectFromString<CustomSecurity>(user.UserSecurity.CustomSecurity);
                integratedSecurity = customSecurity.IntegratedSecurity;
            }

            using (var dbConnection = DataSource.CreateDbConnection(null))
            {
                DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {

                    var userId = user.UserSecurity.ID;

                    // Group links and connection-log references are cleared first so that the
                    // account rows can then be deleted.
                    var sql = "DELETE FROM UserGroupInfo WHERE UserInfoID = ?";
                    IDbDataParameter[] parameters = { DataSource.CreateParameter("@UserInfoID", userId) };
                    DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                    // Null for the userInfo so we don't break the FK constraint.
                    sql = "UPDATE ConnectionLog SET UserInfoID = null WHERE UserInfoID = ?";
                    parameters = new IDbDataParameter[] { DataSource.CreateParameter("@UserInfoID", userId) };
                    DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                    var userInfoId = user.UserSecurity.ID;

                    // Tansfer todo to the currently logged user
                    sql = $"UPDATE Todo SET UserInfoID = @CurrentUserInfoID WHERE UserInfoID = @OldUserInfoID";
                    parameters = new IDbDataParameter[] {
                                        DataSource.CreateParameter("@CurrentUserInfoID", SecurityManager.UserInfoID),
                                        DataSource.CreateParameter("@OldUserInfoID", user.UserAccount.ID)
                    };
                    DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                    sql = "delete from UserProfile where UserID = ?";
                    parameters = new IDbDataParameter[] { DataSource.CreateParameter("@ID", userInfoId) };
                    DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                    // @HistoryID is set inside the batch, not passed in. It holds the highest
                    // history ID before the deletes. Afterwards, only history rows for the user
                    // with a higher ID get the modified date and user-name stamps.
                    sql = "\r\n" +
                          "select @HistoryID = max(ID) from UserInfoHistory where UserInfoID = @UserID;\r\n" +
                          "delete from UserRole where UserID = @UserID;\r\n" +
                          "delete from UserAccount where ID = @UserID;\r\n" +
                          "update UserInfoHistory\r\n" +
                          "set ModifiedDate = @ModifiedDate\r\n" +
                          "   ,ModifiedUsername = @ModifiedUsername\r\n" +
                          "   ,ModifiedLoggedUserName = @ModifiedLoggedUserName\r\n" +
                          "where ID > @HistoryID and UserInfoID = @UserID;";
                    parameters = new IDbDataParameter[]
                    {
                        DataSource.CreateParameter("@UserID", user.UserAccount.ID),
                        DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                        DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                        DataSource.CreateParameter("@ModifiedLoggedUserName",  ToDBString(SecurityManager.CurrentLoggedUserName)),

                    };
                    DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                    // Integrated users are stored under their domain name but exist on the server
                    // under the mapped MySQL name, so the name is converted before the existence
                    // check.
                    var userName = user.UserSecurity.Name;
                    if (integratedSecurity)
                    {
                        userName = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(userName);
                    }

                    // A DROP USER failure is logged silently and does not stop the commit, so the
                    // repository rows are still removed.
                    if (UserExists(userName))
                    {
                        try
                        {
                            sql = $"DROP USER `{Business.MySQLHelper.ProtectBacktick(userName)}`";
                            DataSource.ExecuteNonQuery(sql, dbTransaction);
                        }
                        // A failure to drop the login does not block the flow.
                        catch(Exception ex)
                        {
                           LogManager.LogSilentError(ex);
                        }
                        
                    }

                    dbTransaction.Commit();
                    return true;

                }
                catch (Exception ex)
                {
                    DataSource.Rollback(dbTransaction);
                    LogManager.LogError(ex);
                    UIService.ShowValidationMessage(MsgResources.UnableToDeleteTheUserCrLfCrLf + ex.Message);
                    return false;
                }
            }
        }

        public override UserEntity GetUser()
        {
            var user = base.GetUser();
            AdjustForMySQL(user);
            return user;
        }

        public override UserEntity GetUser(Guid userId)
        {
            var user = base.GetUser(userId);
            AdjustForMySQL(user);
            return user;
        }

        /// <summary>
        /// Sets a new password for another user. A Default-type user gets the hashed password
        /// written to UserAccount. A Sql-type user gets a server-side password change for that
        /// login. Exceptions roll back, are logged at debug level, and return false.
        /// </summary>
        public override bool ResetPassword(UserEntity user, string newPassword)
        {
            var dataSource = DataSource;

            if (dataSource == null) return false;

            using (var dbConnection = dataSource.CreateDbConnection(null))
            {
                DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    bool result = false;

                    switch (user.UserSecurity.ServerUserType)
                    {
                        case ServerUserType.Default:
                            var parameters = new[]
                                {
                                    DataSource.CreateParameter("@Password", EncryptPassword(newPassword)),
                                    DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                                    DataSource.CreateParameter("@ID", user.UserAccount.ID),
                                };
                            // The parameters are listed in the same order as the ? marks.
                            DataSource.ExecuteNonQuery("UPDATE UserAccount SET Password = ?, PasswordFormat = ? WHERE ID = ?", dbTransaction, parameters);
                            result = true;
                            break;
                        case ServerUserType.Sql:
                            // This opens its own connection and transaction through the private
                            // ChangePassword, separate from dbTransaction, and forces the FOR user
                            // clause.
                            result = ChangePassword(user, newPassword.ToSecureString(), true);
                            break;
                    }

                    // The transaction is committed even when result is false, for example for a
                    // user type the switch does not handle.
                    dbTransaction.Commit();
                    return result;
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
        /// Writes the hashed password for the user within the caller's transaction. It runs the
        /// same UPDATE as the Default branch of ResetPassword.
        /// </summary>
        public void SavePassword(UserEntity user, string password, IDbTransaction dbTransaction)
        {
            var parameters = new[]
            {
                DataSource.CreateParameter("@Password", EncryptPassword(password)),
                DataSource.CreateParameter("@PasswordFormat", DefaultUserEntityPasswordFormat),
                DataSource.CreateParameter("@ID", user.UserAccount.ID),
            };
            DataSource.ExecuteNonQuery("UPDATE UserAccount SET Password = ?, PasswordFormat = ? WHERE ID = ?", dbTransaction, parameters);

        }

        /// <summary>
        /// Handles a partial save when only flag bits for repository and/or serials are set. Each
        /// handled bit is subtracted. If nothing remains, the result of the last partial save is
        /// returned. Example: REPOSITORY|SERIAL saves both and returns the serial result. If other
        /// bits remain, or for ALL_ELEMENT, the full save runs.
        /// </summary>
        public override SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SecuritySubDataSource.SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            if (customData == null)
            {
                return SaveDataRowResult.Error;
            }

            if (saveElement != SaveUserElement.ALL_ELEMENT)
            {
                var result = SaveDataRowResult.Error;

                if ((saveElement & SaveUserElement.REPOSITORY) == SaveUserElement.REPOSITORY)
                {
                    result = SaveUserRepository(user);
                    saveElement -= SaveUserElement.REPOSITORY;
                }

                if ((saveElement & SaveUserElement.SERIAL) == SaveUserElement.SERIAL)
                {
                    result = SaveUserSerials(user);
                    saveElement -= SaveUserElement.SERIAL;
                }

                if (saveElement == SaveUserElement.NONE)
                {
                    return result;
                }
            }

            // customData must be a SaveUserInfoAdvancedCustomData. With any other type the `as`
            // cast gives null and DoSaveUserInfo returns Error.
            return DoSaveUserInfo(user, editMode, password, customData as SaveUserInfoAdvancedCustomData, userGroupInfos);
        }

        /// <summary>
        /// On hosts whose name contains the Azure MySQL suffix, the user name is passed through
        /// StringUtils.TrimAfter on "@". Other hosts return the name unchanged, and null or empty
        /// input is returned as is.
        /// </summary>
        internal override string GetNameAlias(string user)
        {
            if (string.IsNullOrEmpty(user))
                return user;

            if (DataSource.Host.Contains(".mysql.database.azure.com"))
            {
                return StringUtils.TrimAfter(user, "@", true);
            }

            return user;
        }

        protected override T[] GetUsers<T>(int userType, Guid? userId = null)
        {
            var user = base.GetUsers<T>(userType, userId);
            user.ForEach(AdjustForMySQL);
            return user;
        }

        /// <summary>
        /// Normalizes a loaded user for MySQL. A missing authentication type is treated as a Sql
        /// login, the assumed flag is cleared, and password change is allowed only for
        /// non-integrated users.
        /// </summary>
        private static void AdjustForMySQL(UserEntity user)
        {
            if (user == null) return;

            if (user.UserSecurity.AuthenticationType is null)
            {
                user.UserSecurity.ServerUserType = ServerUserType.Sql;
            }

            user.UserSecurity.IsServerUserTypeAssumed = false;

            user.UserAccount.IsChangePasswordAllowed = !user.UserSecurity.GetCustomSecurityObject().IntegratedSecurity;
        }

        /// <summary>
        /// Builds CREATE USER for a new login. An integrated user is created under the mapped MySQL
        /// name with the authentication_windows plugin, keeping the original domain name as the AS
        /// string. Otherwise the login is identified by the password. Identifiers go through
        /// ProtectBacktick and literals through ProtectSingleQuote.
        /// </summary>
        void AddLogin(string userName, string password, bool integratedSecurity, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            string sql;

            if (integratedSecurity)
            {
                var mySqlUserName = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(userName);
                sql = $"CREATE USER `{MySQLHelper.ProtectBacktick(mySqlUserName)}` IDENTIFIED WITH authentication_windows AS '{MySQLHelper.ProtectSingleQuote(userName)}';";
            }
            else
            {
                sql = $"CREATE USER `{MySQLHelper.ProtectBacktick(userName)}` IDENTIFIED BY '{MySQLHelper.ProtectSingleQuote(password)}';";
            }

            ExecuteNonQueryWithFailedCommands(sql, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Maps the TLS option to a REQUIRE clause on a USAGE grant for any host. Option values not
        /// listed issue no statement. The callers pass database and user names that are already
        /// backtick-protected.
        /// </summary>
        private void ApplyTlsOption(IDbTransaction dbTransaction, string database, string userName, TlsOption tlsOption, List<string> failedCommands)
        {
            switch (tlsOption)
            {
                case TlsOption.OptionalSecuredConnection:
                    ExecuteWithLog(dbTransaction, $"GRANT USAGE ON `{database}`.* TO `{userName}`@`%` REQUIRE NONE;", failedCommands);
                    break;
                case TlsOption.MandatorySecuredConnection:
                    ExecuteWithLog(dbTransaction, $"GRANT USAGE ON `{database}`.* TO `{userName}`@`%` REQUIRE SSL;", failedCommands);
                    break;
                case TlsOption.MandatorySecuredConnectionVerifyServerCertificateIdentity:
                    ExecuteWithLog(dbTransaction, $"GRANT USAGE ON `{database}`.* TO `{userName}`@`%` REQUIRE X509;", failedCommands);
                    break;
            }
        }

        /// <summary>
        /// Tries ALTER USER first. If that throws, it rolls back, opens a second transaction on the
        /// same connection and tries SET PASSWORD ... PASSWORD(). The first error is logged only
        /// when the fallback also fails, and then the result is false.
        /// </summary>
        private bool ChangePassword(UserEntity userEntity, SecureString newPassword, bool forceForUser = false)
        {
            var dataSource = DataSource;

            if (dataSource == null) return false;

            if (userEntity is null) return false;

            using (var dbConnection = dataSource.CreateDbConnection(null))
            {
                DataSource.OpenConnection(dbConnection);

                Exception mySqlGreaterThan5_7_6Ex = null;
                var dbTransaction = dbConnection.BeginTransaction();

                try
                {
                    // This syntax works from MySQL 5.7.6 or greater
                    dataSource.ExecuteNonQuery($"ALTER USER `{MySQLHelper.ProtectBacktick(userEntity.UserSecurity.Name)}`@`%` IDENTIFIED BY '{MySQLHelper.ProtectSingleQuote(newPassword.FromSecureString())}';", dbTransaction);
                    ExecuteWithLog(dbTransaction, "FLUSH PRIVILEGES;");
                    dbTransaction.Commit();
                    return true;
                }
                catch(Exception ex)
                {
                    DataSource.Rollback(dbTransaction);
                    mySqlGreaterThan5_7_6Ex = ex;
                }

                dbTransaction = dbConnection.BeginTransaction();

                // Fallback to old syntax
                try
                {
                    string forUser = $"FOR `{MySQLHelper.ProtectBacktick(userEntity.UserSecurity.Name)}`@`%`";
                    // Without forceForUser the FOR clause is left out, so SET PASSWORD applies to
                    // the account of the current connection.
                    dataSource.ExecuteNonQuery($"SET PASSWORD {(forceForUser ? forUser : string.Empty)} = PASSWORD('{MySQLHelper.ProtectSingleQuote(newPassword.FromSecureString())}');", dbTransaction);
                    ExecuteWithLog(dbTransaction, "FLUSH PRIVILEGES;");
                    dbTransaction.Commit();
                    return true;
                }
                catch(Exception ex)
                {
                    DataSource.Rollback(dbTransaction);
                    LogManager.LogSilentError(ex);
                    LogManager.LogSilentError(mySqlGreaterThan5_7_6Ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the full user save on one transaction: optional login creation, account, security,
        /// role, profile, privileges, groups, and a password only for newly inserted Default-type
        /// users. Returns Inserted when UpsertUserAccount reports true, otherwise Valid. Exceptions
        /// go to ProcessUnableToSaveUserInfo with the collected failed commands.
        /// </summary>
        private SaveDataRowResult DoSaveUserInfo(UserEntity user, bool editMode, string password, SecuritySubDataSource.SaveUserInfoAdvancedCustomData customData, Guid[] userGroupInfos)
        {
            if (customData == null)
            {
                return SaveDataRowResult.Error;
            }

            // ServerUserType.Default users get their password stored hashed in UserAccount rather
            // than as a server login. That is why they skip CREATE USER and the privilege
            // statements.
            var isWindowsUser = user.UserSecurity.ServerUserType == ServerUserType.Default;

            if (IsLoginEmailSupported)
            {
                // A duplicate login email shows a message and returns before any connection is
                // opened, so nothing is written.
                if (IsLoginEmailAlreadyInUsed(user.UserSecurity.ID.ToString(), user.UserSecurity.LoginEmail))
                {
                    UIService.ShowMessage(MsgResources.UnableToSaveUserDuplicateLoginEmail);
                    return SaveDataRowResult.Valid;
                }
            }

            List<string> failedCommands = new List<string>();

            using (var dbConnection = DataSource.CreateDbConnection(null))
            {
                DataSource.OpenConnection(dbConnection);
                var dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    var customSecurity = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();

                    var userName = user.UserSecurity.Name;
                    bool isRoot = userName.Equals("root", StringComparison.InvariantCultureIgnoreCase);

                    // The root account, users with SQL user management disabled, and names already
                    // in mysql.user are all treated as existing logins, so no CREATE USER is
                    // issued for them.
                    bool loginAlreadyExist = isRoot || customSecurity.DisableSqlUserManagement || UserExists(userName);
                    if (!isRoot && !(isWindowsUser || editMode || loginAlreadyExist) && !customSecurity.DisableSqlUserManagement)
                    {
                        //When add user we need a password if the user is sql
                        if (string.IsNullOrEmpty(password) && !customData.IntegratedSecurity)
                        {
                            UIService.ShowValidationMessage(MsgResources.UnableToAddTheUserNoPasswordSpecified);
                            return SaveDataRowResult.Error;
                        }

                        AddLogin(userName, password, customData.IntegratedSecurity, dbTransaction, failedCommands);
                    }

                    // Root is always saved as an administrator.
                    if (isRoot)
                    {
                        user.UserSecurity.IsAdministrator = true;
                    }

                    var result = UpsertUserAccount(user, dbTransaction);
                    UpsertUserSecurity(user, dbTransaction);

                    if (IsUserRoleSupported)
                    {
                        UpdateUserRole(user, dbTransaction);
                    }

                    if (IsUserProfileSupported)
                    {
                        UpsertUserProfile(user, dbTransaction);
                    }

                    if (!isWindowsUser && !customSecurity.DisableSqlUserManagement)
                    {
                        SetSecurity(user,
                                customData.IntegratedSecurity,
                                dbTransaction,
                                failedCommands);
                    }

                    SaveUserInfoGroups(user, userGroupInfos, dbTransaction);

                    // Both operands are evaluated, since this is the non-short-circuit &. The
                    // password is written only on insert of a Default-type user.
                    if ((result & isWindowsUser))
                    {
                        SavePassword(user, password, dbTransaction);
                    }

                    dbTransaction.Commit();
                    // Commands that failed without aborting the save are reported only after the
                    // commit.
                    ShowFailedCommandsWarning(failedCommands);

                    // When a login already existed, the password typed here was not applied to it,
                    // so the user is told.
                    if (!string.IsNullOrEmpty(password) & loginAlreadyExist)
                    {
                        UIService.ShowMessage(MsgResources.ThePasswordCantBeSetLoginAlreadyExistsButCreated);
                    }

                    if (result)
                    {
                        return SaveDataRowResult.Inserted;
                    }

                    return SaveDataRowResult.Valid;

                }
                catch (Exception ex)
                {
                    return ProcessUnableToSaveUserInfo(dbTransaction, ex, failedCommands);
                }
            }
        }

        /// <summary>
        /// Returns null for an empty password. Otherwise, with the Hashed format, it returns the
        /// AdvancedEncryptionManager hash.
        /// </summary>
        private string EncryptPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return null;

            if (DefaultUserEntityPasswordFormat == UserEntityPasswordFormat.Hashed)
            {
                return AdvancedEncryptionManager.HashPassword(password);
            }

            return null;
        }

        private void ExecuteWithLog(IDbTransaction dbTransaction, string sql, List<string> failedCommands = null)
        {
            ExecuteNonQueryWithFailedCommands(sql, null, dbTransaction, failedCommands);
        }

        /// <summary>
        /// Runs the grant when the condition is true and the revoke otherwise. The exception is
        /// caught, so the transaction continues. A "no such grant" error from revoking an absent
        /// privilege is ignored. Any other error is logged at debug level and the statement is
        /// added to failedCommands when a list is given.
        /// </summary>
        void GrantOrRevoke(IDbTransaction dbTransaction, bool condition, string grant, string revoke, List<string> failedCommands)
        {
            string sql = condition ? grant : revoke;
            try
            {
                DataSource.ExecuteNonQuery(sql, dbTransaction);
            }
            catch (Exception ex)
            {
                // We don't care if there is no grant to remove
                if (ex.Message.Contains("There is no such grant defined for user"))
                {
                    return;
                }

                LogManager.LogDebug(ex);

                if (failedCommands != null)
                {
                    failedCommands.Add(sql);
                }
            }
        }

        /// <summary>
        /// Counts mysql.user rows with Super_priv 'Y' for the given name. The first successful
        /// answer is cached and returned on later calls, whatever user is passed. A privilege error
        /// on table 'user' caches false. Other errors are rethrown and leave the cache empty, so
        /// the next call queries again.
        /// </summary>
        bool IsMySqlAdministrator(string user)
        {
            if (!cachedIsSystemAdministrator.HasValue)
            {
                try
                {
                    using (var dbConnection = DataSource.CreateDbConnection(null))
                    {
                        DataSource.OpenConnection(dbConnection);
                        IDbDataParameter[] parameters = { DataSource.CreateParameter("@loginname", user) };
                        int result = DataSource.ExecuteScalar("select count(*) from mysql.user where Super_priv = 'Y' and user = ?", dbConnection, parameters);
                        cachedIsSystemAdministrator = result > 0;
                    }
                }
                catch (Exception exception)
                {
                    if (exception.Message.Contains("for table 'user'"))
                    {
                        // not privilege to read the user table, assume this user is not administrator 
                        cachedIsSystemAdministrator = false;
                    }
                    else
                    {
                        throw;
                    }
                }

            }
            return cachedIsSystemAdministrator.GetValueOrDefault();
        }

        /// <summary>
        /// First reads Ssl_cipher from SHOW STATUS. A returned row sets the protocol to the cipher
        /// name, marks the connection secure when that name is non-empty, and returns. If no row
        /// comes back or the query fails, it asks performance_schema.threads for this connection's
        /// CONNECTION_TYPE. A failure there leaves empty and not secure.
        /// </summary>
        private bool LoadConnectionInformation()
        {
            try
            {
                using (var dbConnection = DataSource.CreateDbConnection(null))
                {
                    DataSource.OpenConnection(dbConnection);
                    using (var reader = DataSource.ExecuteReader(@"SHOW STATUS LIKE 'Ssl_cipher'", dbConnection))
                    {
                        while (reader.Read())
                        {
                            cachedConnectionProtocol = reader.ReadString(1);
                            cachedIsSecureConnection = !string.IsNullOrEmpty(cachedConnectionProtocol);
                            return true;
                        }
                    }
                }
            }
            catch
            {
                cachedConnectionProtocol = string.Empty;
                cachedIsSecureConnection = false;
            }

            try
            {
                using (var dbConnection = DataSource.CreateDbConnection(null))
                {
                    DataSource.OpenConnection(dbConnection);
                    //https://dev.mysql.com/doc/refman/5.7/en/performance-schema-threads-table.html

                    cachedConnectionProtocol = ((DatabaseConnectionDataSource)DataSource).ExecuteScalar<string>(@"select CONNECTION_TYPE from performance_schema.threads where processlist_id = CONNECTION_ID();", dbConnection);


                    // Only a CONNECTION_TYPE equal to "SSL/TLS", ignoring case, counts as secured.
                    cachedIsSecureConnection = string.Compare(cachedConnectionProtocol, "SSL/TLS", StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }
            catch
            {
                cachedConnectionProtocol = string.Empty;
                cachedIsSecureConnection = false;
            }

            return true;
        }

        /// <summary>
        /// Applies privileges for the user at host '%' on the repository database. Administrators
        /// get SELECT on mysql.user, all database privileges and CREATE USER, each with grant
        /// option, and non-administrators have those three revoked. Non-administrators then get DML
        /// and EXECUTE. TLS requirements and FLUSH PRIVILEGES follow.
        /// </summary>
        private void SetSecurity(UserEntity user, bool integratedSecurity, IDbTransaction dbTransaction, List<string> failedCommands)
        {
            string name = user.UserSecurity.Name;
            string database = DataSource.Database;

            if (integratedSecurity)
            {
                name = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(name);
            }

            // Names are escaped once here, so ApplyTlsOption receives already-protected values.
            name = MySQLHelper.ProtectBacktick(name);
            database = MySQLHelper.ProtectBacktick(database);

            GrantOrRevoke(dbTransaction, user.UserSecurity.IsAdministrator, $"GRANT SELECT ON `mysql`.`user` TO `{name}`@`%` WITH GRANT OPTION;", $"REVOKE SELECT ON `mysql`.`user` FROM `{name}`@`%`;", failedCommands);

            GrantOrRevoke(dbTransaction, user.UserSecurity.IsAdministrator, $"GRANT ALL PRIVILEGES ON `{database}`.* TO `{name}`@`%` WITH GRANT OPTION;", $"REVOKE ALL PRIVILEGES ON `{database}`.* FROM `{name}`@`%`;", failedCommands);

            GrantOrRevoke(dbTransaction, user.UserSecurity.IsAdministrator, $"GRANT CREATE USER ON *.* TO `{name}`@`%` WITH GRANT OPTION;", $"REVOKE CREATE USER ON *.* FROM `{name}`@`%`;", failedCommands);

            if (!user.UserSecurity.IsAdministrator)
            {
                ExecuteWithLog(dbTransaction, $"GRANT SELECT, INSERT, DELETE, UPDATE ON `{database}`.* TO `{name}`@`%`;", failedCommands);
                ExecuteWithLog(dbTransaction, $"GRANT EXECUTE ON `{database}`.* TO `{name}`@`%`;", failedCommands);
            }

            var customSecurity = user.UserSecurity.GetCustomSecurityObject();

            // A user without a CustomSecurity object gets no TLS REQUIRE statement.
            if (customSecurity != null)
            {
                ApplyTlsOption(dbTransaction, database, name, customSecurity.TlsOption, failedCommands);
            }

            // Flush privileges
            ExecuteWithLog(dbTransaction, "FLUSH PRIVILEGES", failedCommands);
        }

        /// <summary>
        /// Runs without the caller's transaction. ExecuteScalar returns null when no row matches,
        /// so a null result means no such login exists.
        /// </summary>
        private bool UserExists(string userName)
        {
            // Check if user exists
            var sql = "select 1 from mysql.user where user = ?";
            IDbDataParameter[] parameters = { DataSource.CreateParameter("@UserName", userName) };
            var val = DataSource.ExecuteScalar<object>(sql, parameters);
            return val != null;
        }
    }
}
