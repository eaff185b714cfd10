/*
 * Stores and loads the security model of a database connection data source: users with their
 * account, security and profile rows, roles, groups and their memberships, repositories, personal
 * connections and user settings. All of it runs as SQL built around SQLTablePrefix through the
 * parent DatabaseConnectionDataSource. Each write opens its own connection and transaction and
 * passes that transaction to every insert, update and exists check, then commits, or rolls back,
 * logs and reports. Most reads run outside any transaction. GetUser caches the current user, and
 * ResetUserCache or a settings save clears it. Optional columns are added only under their support
 * flags, with markers and parameters appended in matching order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using System.Data;
using System.Data.SqlClient;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business.Info;
using Daldevel.Utils;
using Core.Utils;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.BaseClasses;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using System.IO;
using Daldevel.RemoteDesktopManager.Common;
using Daldevel.Sessions.Business.Entities;
using DataRow = System.Data.DataRow;
using DataTable = System.Data.DataTable;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The support flags used throughout (IsSupported, IsRepositorySupported, IsLicensesSupported
    /// and the others), CurrentLoggedUserName, UserID and the Parent reference are inherited. Every
    /// override here reads them at call time, so the SQL a method builds can differ between data
    /// sources with different schemas.
    /// </summary>
    public class DatabaseSecuritySubDataSource : SecuritySubDataSource
    {
        #region Variables

        /// <summary>
        /// Only GetUser sets this, from the row matching the logged name or its alias. It is
        /// returned unchanged while its Name still equals either of those, ignoring case, so a
        /// change of logged user makes GetUser query again. ResetUserCache clears it, and so does a
        /// committed UpdateUserSettings. SetCachedUserOverrides edits its ConnectionOverrides in
        /// place without writing to the database.
        /// </summary>
        private UserEntity cachedUserEntity;

        #endregion

        #region Properties

        /// <summary>
        /// Reported as supported unconditionally. ChangeSecurityProvider is where stored entries
        /// are re-saved through a new provider.
        /// </summary>
        public override bool IsContentEncryptionSupported => true;

        /// <summary>
        /// The `as` cast gives null rather than throwing when the parent is another kind of data
        /// source. GetUserCount tests the result for null and ChangeSecurityProvider tests its own
        /// cast of Parent. The other methods use it directly.
        /// </summary>
        private DatabaseConnectionDataSource DataSource => Parent as DatabaseConnectionDataSource;

        #endregion

        #region Methods

        /// <summary>
        /// Null is ignored and rollback errors are swallowed, so this is safe to call from catch
        /// blocks whose connection may already be broken.
        /// </summary>
        public static void Rollback(System.Data.IDbTransaction dbTransaction)
        {
            // This static form is what CreateInternalUserInfo, UpdatePersonalConnections and
            // UpdateUserSettings call. The other write methods call DataSource.Rollback.
            if (dbTransaction == null)
            {
                return;
            }

            try
            {
                dbTransaction.Rollback();
            }
            catch
            {
                //Eat exception
            }
        }
        
        /// <summary>
        /// Re-saves every stored entry through a new security provider inside one transaction. It
        /// then records the provider's name and configuration in the data source settings and
        /// switches the data source to that provider. It returns false without touching the
        /// database when the parent is not a database source, configurationResult is null or no
        /// connection could be created. It returns false after rollback and an error dialog when
        /// any step throws, and true only after the commit.
        /// </summary>
        public override bool ChangeSecurityProvider(ISecurityProvider securityProvider, SecurityProviderConfigurationResult configurationResult)
        {
            var datasource = Parent as DatabaseConnectionDataSource;

            if (datasource == null || configurationResult == null)
            {
                return false;
            }

            // The connection is disposed on every exit path, including the early return when
            // CreateDbConnection gives null.
            using (var dbConnection = datasource.CreateDbConnection())
            {
                if (dbConnection == null)
                {
                    return false;
                }

                // Every listed repository plus the global one is re-saved, so that all stored
                // content ends up under the new provider.
                var repositoryIdList = datasource.Security.GetRepositories(true).Select(r => r.ID).ToList();
                repositoryIdList.Add(BusinessManager.RepositoryService.GlobalRepositoryID);

                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // The new provider is initialized before any entry is re-saved, because
                        // SaveConnections encrypts with the provider passed to it.
                        securityProvider.Initialize((IConnectionDataSource)Parent, configurationResult);
                        // The current RepositoryID is captured here because the loop below
                        // overwrites it once per repository.
                        var oldRepositoryId = datasource.RepositoryID;
                        foreach (var repositoryID in repositoryIdList)
                        {
                            // Entries are read with the explicit repository ID and on the same
                            // transaction, before RepositoryID is switched. The read therefore
                            // does not depend on which repository the data source currently points
                            // at.
                            var entries = datasource.GetAllRepositoryEntries(repositoryID, dbTransaction);
                            // SaveConnections reads the current repository from the data source,
                            // so RepositoryID is switched for each pass and restored afterwards.
                            datasource.RepositoryID = repositoryID.ToString();
                            // The new provider is passed explicitly because
                            // datasource.SecurityProvider still holds the old one until every
                            // write has finished. The repository ID is passed as well, so each
                            // entry is written back into the repository it came from.
                            datasource.SaveConnections(entries, dbTransaction, securityProvider, repositoryID);
                        }
                        // This restore is skipped if an exception is thrown mid-loop. In that case
                        // RepositoryID keeps the last value set.
                        datasource.RepositoryID = oldRepositoryId;

                        //Update the DataSourceSettings
                        var dsSettings = datasource.GetDataSourceSettings(dbTransaction) ?? new DataSourceSettings();

                        // When no settings row exists yet, a fresh DataSourceSettings is filled in
                        // and saved. In that case only the two provider fields differ from its
                        // defaults.
                        dsSettings.SecurityProviderName = securityProvider.Name;
                        dsSettings.SecurityProviderSettings = configurationResult.Configuration;

                        datasource.SaveDataSourceSettings(dsSettings, dbTransaction);

                        // The data source only switches to the new provider after all writes
                        // succeed, but before the commit.
                        datasource.SecurityProvider = securityProvider;

                        //if we got to this point everything worked!, commit
                        dbTransaction.Commit();

                        return true;
                    }
                    catch (Exception e)
                    {
                        // Any failure rolls back every re-encrypted entry and the settings change
                        // together.
                        DataSource.Rollback(dbTransaction);
                        // ToString carries the exception type and stack trace, where most other
                        // handlers in this class show only e.Message.
                        UIService.ShowErrorMessage(e.ToString());
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the account, security and profile rows of a brand-new UserEntity named after
        /// CurrentLoggedUserName. SavePersonalConnections and SaveUserSettings call it when
        /// SecurityManager has no UserInfoID yet. It returns true after the commit. On any
        /// exception it rolls back, logs, shows a validation message and falls through to false.
        /// </summary>
        public override bool CreateInternalUserInfo()
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // Every field not set on the next two lines keeps the value
                        // UserEntity.Create gave it, and the three inserts below write those
                        // values as they are.
                        var user = UserEntity.Create();
                        user.UserSecurity.Name = CurrentLoggedUserName;
                        // The internal user is an administrator only if the current login is a
                        // system or database administrator.
                        user.UserSecurity.IsAdministrator = IsSystemAdministrator || IsDatabaseAdministrator;
                        // Account, security and profile rows are inserted in one transaction, so a
                        // failure leaves none of them.
                        InsertUserAccount(user, dbTransaction);
                        InsertUserSecurity(user, dbTransaction);
                        InsertUserProfile(user, dbTransaction);
                        dbTransaction.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        Rollback(dbTransaction);
                        Parent.LogError(e);
                        UIService.ShowValidationMessage(MsgResources.UnableToSaveUser + "\r\n\r\n" + e.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a group in three steps on one transaction. Connections that use the group as
        /// SecurityGroup are reset to null, the membership rows in UserGroupInfo are removed, and
        /// then the group row is deleted and its new history rows are stamped with the time and
        /// user names. It returns true after the commit. Any failure rolls back all three steps, is
        /// logged and shown, and returns false.
        /// </summary>
        public override bool DeleteGroupInfo(Guid groupInfoId)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // Connections are detached from the group before the group row is deleted,
                        // so no connection keeps pointing at a missing group.
                        var sql = $"update {DataSource.SQLTablePrefix}Connections set SecurityGroup = null where SecurityGroup = ?";
                        // The @ names only label the parameters. Each `?` takes the next parameter
                        // of the array in order, which is why the last statement below needs the
                        // same ID three times.
                        var parameters = new[] { DataSource.CreateParameter("@GroupInfoID", DataSource.GetGuidValue(groupInfoId)) };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                        // Membership links are removed before the group itself, inside the same
                        // transaction.
                        sql = $"delete from {DataSource.SQLTablePrefix}UserGroupInfo where GroupInfoID = ?";
                        parameters = new[] { DataSource.CreateParameter("@GroupInfoID", DataSource.GetGuidValue(groupInfoId)) };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                        // Position 0 is the SQL variable declaration keyword from
                        // SQLVariableDeclare and position 1 is the table prefix. The `?` markers
                        // bind in order: lookup ID, delete ID, date, Windows user, logged user,
                        // update ID.
                        sql = @"{1} @HistoryID int;
select @HistoryID = max(ID) from {0}GroupInfoHistory where GroupInfoID = ?;
delete from {0}GroupInfo where ID = ?;
update {0}GroupInfoHistory set ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? where ID > @HistoryID and GroupInfoID = ?;";
                        
                        // Worked example: suppose history rows up to ID 40 exist for the group and
                        // rows 41 and 42 appear during the delete. @HistoryID then holds 40, so
                        // only rows 41 and 42 receive ModifiedDate and the two user names, and
                        // earlier rows keep their own stamps.
                        parameters = new[]
                                     {
                                         DataSource.CreateParameter("@GroupInfoID", DataSource.GetGuidValue(groupInfoId)),
                                         DataSource.CreateParameter("@GroupInfoID2", DataSource.GetGuidValue(groupInfoId)),
                                         DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                         DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                         DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                         DataSource.CreateParameter("@GroupInfoID3", DataSource.GetGuidValue(groupInfoId)),
                                     };
                        // Format fills {0} with the table prefix and {1} with the declaration
                        // keyword. That argument order is the reverse of the order in which the
                        // two slots appear in the text.
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLVariableDeclare), dbTransaction, parameters);

                        //if we got to this point everything worked!, commit
                        dbTransaction.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(e);
                        UIService.ShowValidationMessage(string.Format(MsgResources.UnableToDeleteTheUserX, e.Message));
                    }
                }
            }

            return false;
        }

        public override bool DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // A move is only attempted when a target ID is given and that repository
                        // row actually exists. Otherwise the method falls back to deleting all
                        // content.
                        var canMove = newRepositoryID.HasValue;
                        IDbDataParameter[] parameters;
                        if (canMove)
                        {
                            parameters = new[]
                                         {
                                             DataSource.CreateParameter("@newRepositoryID", DataSource.GetGuidValue(newRepositoryID))
                                         };
                            var sql = @"select 1 from {0}Repository where ID = @newRepositoryID";
                            // This check runs outside the transaction, on its own connection.
                            canMove = DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), parameters) != null;
                        }

                        var sqlQuery = canMove ? @"
delete from {0}Connections where RepositoryID = @RepositoryID and ConnectionType = 92;

update {0}Connections
set RepositoryID = @NewRepositoryID,
    ModifiedDate = @ModifiedDate,
    ModifiedUsername = @ModifiedUsername,
    ModifiedLoggedUserName = @ModifiedLoggedUserName
where RepositoryID = @RepositoryID;

update {0}ConnectionState
set RepositoryID = @NewRepositoryID
where RepositoryID = @RepositoryID;

update {0}ConnectionHistory
set RepositoryID = @NewRepositoryID
where HistoryType = 'D' and RepositoryID = @RepositoryID;"
                                                   : @"
update {0}Connections
set ModifiedDate = @ModifiedDate,
    ModifiedUsername = @ModifiedUsername,
    ModifiedLoggedUserName = @ModifiedLoggedUserName
where RepositoryID = @RepositoryID;

delete t 
from {0}Todo t
    inner join {0}Connections c on c.ID = t.ConnectionID
where c.RepositoryID = @RepositoryID;

delete a 
from {0}Attachment a
    inner join {0}Connections c on c.ID = a.ConnectionID
where c.RepositoryID = @RepositoryID;

delete from {0}ConnectionState where RepositoryID = @RepositoryID;

delete from {0}Connections where RepositoryID = @RepositoryID;
";

                        // Both branches finish by stamping and then deleting the repository row.
                        // The stamp comes first so a history record of the deletion carries the
                        // modifier.
                        sqlQuery = sqlQuery + @"

update {0}Repository
set ModifiedDate = @ModifiedDate,
    ModifiedUsername = @ModifiedUsername,
    ModifiedLoggedUserName = @ModifiedLoggedUserName
where ID = @RepositoryID;

delete from {0}Repository where ID = @RepositoryID;";

                        // The same five parameters are bound for either branch, but only the move
                        // branch refers to @newRepositoryID.
                        parameters = new[]
                                     {
                                         DataSource.CreateParameter("@RepositoryID", DataSource.GetGuidValue(repositoryId)),
                                         DataSource.CreateParameter("@newRepositoryID", DataSource.GetGuidValue(newRepositoryID)),
                                         DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                         DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                         DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                     };
                        // The chosen branch and the final stamp and delete of the repository row
                        // run as one batch under the transaction. An exception from any statement
                        // reaches the catch below, which rolls the whole batch back.
                        DataSource.ExecuteNonQuery(string.Format(sqlQuery, DataSource.SQLTablePrefix), dbTransaction, parameters);

                        //if we got to this point everything worked!, commit
                        dbTransaction.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(e);
                        UIService.ShowValidationMessage(MsgResources.UnableToDeleteTheRoleCrLfCrLf + e.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a role by its account ID. Group memberships go first. Then one batch deletes the
        /// UserRole links pointing at the role and the UserAccount row, and stamps the history rows
        /// created by that batch. It returns true after the commit. A failure rolls back, is logged
        /// and shown, and returns false.
        /// </summary>
        public override bool DeleteRole(RoleEntity role)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var sql = $"delete from {DataSource.SQLTablePrefix}UserGroupInfo where UserInfoID = ?";
                        var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(role.UserAccount.ID)) };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                        // Same pattern as the group delete: remember the highest history ID,
                        // delete, then stamp only the history rows the delete produced.
                        sql = @"{1} @HistoryID int;
select @HistoryID = max(ID) from {0}UserInfoHistory where UserInfoID = @UserID;
delete from {0}UserRole where RoleID = @UserID;
delete from {0}UserAccount where ID = @UserID;
update {0}UserInfoHistory
set ModifiedDate = @ModifiedDate
   ,ModifiedUsername = @ModifiedUsername
   ,ModifiedLoggedUserName = @ModifiedLoggedUserName
where ID > @HistoryID and UserInfoID = @UserID;";

                        parameters = new[]
                                     {
                                         DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(role.UserAccount.ID)),
                                         DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                         DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                         DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                     };
                        // Unlike DeleteGroupInfo, this batch uses named placeholders, so @UserID
                        // is bound once and reused by all four statements that filter on it.
                        // Format again takes the table prefix for {0} and the declaration keyword
                        // for {1}.
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLVariableDeclare), dbTransaction, parameters);

                        //if we got to this point everything worked!, commit
                        dbTransaction.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(e);
                        UIService.ShowValidationMessage(MsgResources.UnableToDeleteTheRoleCrLfCrLf + e.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An unsupported source yields null here, not an empty table.
        /// </summary>
        public override DataTable GetAllUserGroupInfos()
        {
            if (!IsSupported)
            {
                return null;
            }

            return DataSource.GetData("SELECT * FROM UserGroupInfo U");
        }

        /// <summary>
        /// Reads the full ConnectionOverrides text of the account whose ID is UserID, with no
        /// support check and no exception handling. The list query built in GetUsersSQL returns
        /// only a '[VALUE]' marker for this column, so the content itself is read here.
        /// </summary>
        public override string GetConnectionOverrides()
        {
            var parameters = new[] { DataSource.CreateParameter("@ID", DataSource.GetGuidValue(UserID)) };

            return DataSource.ExecuteScalar<string>($"select ConnectionOverrides from {DataSource.SQLTablePrefix}UserAccount where ID = ?;", parameters);
        }


        /// <summary>
        /// The account is resolved through GetUser, which may serve the cached entity. No current
        /// user gives null before any query runs.
        /// </summary>
        public override string GetConnectionOverridesHash()
        {
            var user = GetUser();

            if (user == null)
            {
                return null;
            }

            try
            {
                var sql = $"select ConnectionOverridesCacheID from {DataSource.SQLTablePrefix}UserAccount where ID = ?";
                var parameters = new[]
                                 {
                                     DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(user.UserAccount.ID))
                                 };
                var connectionOverridesCacheID = DataSource.ExecuteScalar<string>(sql, parameters);
                return connectionOverridesCacheID;
            }
            catch (Exception)
            {
                // If the column query fails, the base implementation's value is returned instead.
                return base.GetConnectionOverridesHash();
            }
        }

        /// <summary>
        /// Loads every group row and maps each one through GroupInfoEntity.ToEntity. It returns
        /// null, not an empty array, when unsupported. The format string is set before the support
        /// check but filled only after it.
        /// </summary>
        public override GroupInfoEntity[] GetGroupInfos()
        {
            var sql = "select * from {0}GroupInfo";
            if (!IsSupported)
            {
                return null;
            }

            sql = string.Format(sql, DataSource.SQLTablePrefix);
            return DataSource.GetData(sql).Rows.Cast<DataRow>().Select(GroupInfoEntity.ToEntity).ToArray();
        }

        /// <summary>
        /// The inner join keeps only groups that have a UserGroupInfo row for userInfoId. With
        /// `select *`, each row carries the columns of both tables, including two ID columns, and
        /// ToEntity reads from that combined row.
        /// </summary>
        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            if (!IsSupported)
            {
                return null;
            }

            var sql = @"
select * 
from {0}GroupInfo G
    inner join {0}UserGroupInfo U on G.ID = U.GroupInfoID
where U.UserInfoID = ?";


            sql = string.Format(sql, DataSource.SQLTablePrefix);
            var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(userInfoId)) };
            return DataSource.GetData(sql, parameters).Rows.Cast<DataRow>().Select(GroupInfoEntity.ToEntity).ToArray();
        }

        /// <summary>
        /// Reads PersonalConnectionCacheID for SecurityManager.UserInfoID.
        /// UpdatePersonalConnections writes a new Guid there on every committed save, so a value
        /// that differs from an earlier read means the personal connections were saved again since.
        /// Any error is logged without a dialog and gives null.
        /// </summary>
        public override string GetPrivateConnectionCacheID()
        {
            try
            {
                var sql = @"select PersonalConnectionCacheID from {0}UserAccount where ID = ?;";
                sql = string.Format(sql, DataSource.SQLTablePrefix);
                return DataSource.ExecuteScalar<string>(sql, DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID)));
            }
            catch (Exception e)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(e);
                return null;
            }
        }

        /// <summary>
        /// Reads the stored PersonalConnections text for SecurityManager.UserInfoID. Any error is
        /// logged without a dialog and gives null.
        /// </summary>
        public override string GetPrivateConnections()
        {
            try
            {
                var sql = @"select PersonalConnections from {0}UserAccount where ID = ?;";
                sql = string.Format(sql, DataSource.SQLTablePrefix);
                return DataSource.ExecuteScalar<string>(sql, DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID)));
            }
            catch (Exception e)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(e);
                return null;
            }
        }

        /// <summary>
        /// Get all repositories
        /// </summary>
        /// <param name="includeDefault">if true, include the default repository</param>
        /// <returns>Array of repositories</returns>
        public override RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            // Both public repository readers answer null when repositories are unsupported, so
            // callers must tell that case apart from an empty array.
            if (!IsRepositorySupported)
            {
                return null;
            }

            // Passing null to the private overload skips the ID filter, so every repository row is
            // loaded before the default one is dropped.
            var repositories = GetRepositories(null);

            if (!includeDefault)
            {
                // The default repository is filtered out in memory after all rows are loaded.
                return repositories.Where(r => r.ID != ConnectionDefinitionManager.DefaultRepositoryID).ToArray();
            }

            return repositories;
        }

        public override RepositoryEntity GetRepository(string repositoryID)
        {
            if (!IsRepositorySupported)
            {
                return null;
            }

            // An empty ID returns null here, before any query runs. The private overload would
            // otherwise treat it as "no filter" and load every repository.
            if (string.IsNullOrEmpty(repositoryID))
            {
                return null;
            }

            var repositories = GetRepositories(repositoryID);

            // Empty results give null rather than throwing.
            if (ArrayUtils.IsNullOrEmpty(repositories))
            {
                return null;
            }

            return repositories.FirstOrDefault();
        }

        /// <summary>
        /// Roles are UserSecurity rows with UserType 1, built as RoleEntity through the same query
        /// and row mapping that lists users.
        /// </summary>
        public override RoleEntity[] GetRoles()
        {
            return GetUsers<RoleEntity>(1);
        }

        /// <summary>
        /// Reads SecurityKey from the UserAccount table, not the column of the same name in
        /// UserSecurity. It deserializes that text as a SecurityKeyInfo and returns its
        /// TwoFactorInfo. Failures, deserialization errors included, are logged at debug level and
        /// give null.
        /// </summary>
        public override TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            try
            {
                var sql = $"select SecurityKey from {DataSource.SQLTablePrefix}UserAccount where ID = @ID";
                var parameters = new[]
                                 {
                                     DataSource.CreateParameter("@ID", DataSource.GetGuidValue(userInfoID))
                                 };
                var securityKey = DataSource.ExecuteScalar<string>(sql, parameters);

                // No stored key means no two-factor info.
                if (securityKey.IsNullOrEmpty())
                {
                    return null;
                }

                var securityKeyInfo = SerializationManager.LoadObjectFromString<SecurityKeyInfo>(securityKey, false);

                return securityKeyInfo.TwoFactorInfo;
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
                return null;
            }
        }

        /// <summary>
        /// Resolves the current login to a full UserEntity. Without support it defers to the base
        /// class. Otherwise it reuses the cache while the name still matches. If not, it queries
        /// the account, security and profile of UserType 0 rows whose Name equals the login or its
        /// alias, ignoring case, then builds, caches and migrates a new entity.
        /// </summary>
        public override UserEntity GetUser()
        {
            if (!IsSupported)
            {
                return base.GetUser();
            }

            var cu = CurrentLoggedUserName;
            // GetNameAlias returns its input unchanged in this class, so both query parameters
            // carry the same name unless a subclass overrides it.
            var userAlias = GetNameAlias(cu);

            // The cache is reused only while it belongs to the current name or alias.
            // ResetUserCache forces a reload.
            if (cachedUserEntity != null)
            {
                if (cachedUserEntity.UserSecurity.Name.Equals(cu, StringComparison.InvariantCultureIgnoreCase)
                    || cachedUserEntity.UserSecurity.Name.Equals(userAlias, StringComparison.InvariantCultureIgnoreCase))
                {
                    return cachedUserEntity;
                }
            }

            //1.1.14.1
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@Name", cu),
                                 DataSource.CreateParameter("@Alias", userAlias)
                             };

            // The profile ID is aliased as 'UserProfile.ID' because the join returns several
            // columns named ID.
            var rows = DataSource.GetData($@"select a.*, s.*, p.*, p.ID as 'UserProfile.ID'
from {DataSource.SQLTablePrefix}UserAccount a
    inner join {DataSource.SQLTablePrefix}UserSecurity s on a.ID = s.ID
    left outer join {DataSource.SQLTablePrefix}UserProfile p on p.UserID = a.ID
where s.UserType = 0
 and (upper(s.Name) = upper(@Name) or upper(s.Name) = upper(@Alias));", parameters);

            if (rows.Rows.Count > 0)
            {
                //Find row
                var row = rows.Rows[0];

                // With several matches, an exact match on the logged name is preferred. Failing
                // that, the first row is used.
                if (rows.Rows.Count > 1)
                {
                    foreach (DataRow dr in rows.Rows)
                    {
                        if (((string)dr["Name"]).Equals(cu, StringComparison.OrdinalIgnoreCase))
                        {
                            row = dr;
                            break;
                        }
                    }

                    // The list of matched names is built and logged only when Data-level debugging
                    // is enabled, so the common path does no extra string work.
                    if (OptionManager.Options.IsDebugLevel(DebugLevel.Data))
                    {
                        //If more than one rows, log a debug message
                        var usernames = string.Empty;
                        foreach (DataRow dr in rows.Rows)
                        {
                            usernames = usernames + Environment.NewLine + (string)dr["Name"];
                        }

                        LogManager.LogDebug($"SecuritySubDataSource.GetUser() returned multiple rows for value [{CurrentLoggedUserName}].\r" +
                                            $"Using: {(string)row["Name"]}\r" +
                                            $"Names:{usernames}"
                                            , DebugLevel.Data);
                    }
                }

                //Extract the UserAccountEntity
                var userAccount = UserAccountEntity.ToEntity(row);
                var userSecurity = UserSecurityEntity.ToEntity(row);
                // Without user profile support, the profile takes the security ID so it still
                // lines up with the user.
                var userProfile = IsUserProfileSupported ? UserProfileEntity.ToEntity((DataRow)row) : new UserProfileEntity
                                                                                                      {
                                                                                                          ID = userSecurity.ID
                                                                                                      };

                //Create the entity
                cachedUserEntity = new UserEntity(userAccount, userSecurity, userProfile);

                // MigrateUser changes only the in-memory entity. Nothing in this method writes the
                // migrated values back to the database.
                MigrateUser(cachedUserEntity);
            }
            else
            {
                //No row found (Reported in LOGKN-200)
                LogManager.LogDebug($"SecuritySubDataSource.GetUser() no rows returned value [{CurrentLoggedUserName}].", DebugLevel.Data);
            }

            // When no row is found, this returns whatever was cached before, which may be null.
            return cachedUserEntity;
        }

        /// <summary>
        /// Loads only the user with this ID through GetUsers with UserType 0, then re-checks the
        /// security ID, so no match gives null. Roles, being UserType 1, are never returned here.
        /// </summary>
        public override UserEntity GetUser(Guid userId)
        {
            return GetUsers<UserEntity>(0, userId).FirstOrDefault(u => u.UserSecurity.ID == userId);
        }

        public override int GetUserCount()
        {
            // -1 means there is no database data source. Only UserType 0 accounts are counted.
            return DataSource == null
                       ? -1
                       : DataSource.ExecuteScalar($"select count(*) from {DataSource.SQLTablePrefix}UserSecurity where UserType = 0;");
        }

        /// <summary>
        /// Unlike the other readers, an unsupported source gives an empty array rather than null.
        /// The reader runs on the connection opened here, which is disposed when the using block
        /// ends.
        /// </summary>
        public override Guid[] GetUserGroupInfos(Guid userInfoId)
        {
            if (!IsSupported)
            {
                return new Guid[] { };
            }

            var parameters = new[] { DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(userInfoId)) };

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                var row = DataSource.ExecuteReader($"select GroupInfoID from {DataSource.SQLTablePrefix}UserGroupInfo where UserInfoID = ?", dbConnection, parameters);

                var userGroupInfos = new List<Guid>();

                // NULL group IDs are skipped.
                while (row.Read())
                {
                    if (!row.IsDBNull(0))
                    {
                        userGroupInfos.Add(row[0].ToGuid());
                    }
                }

                return userGroupInfos.ToArray();
            }
        }

        public override UserEntity[] GetUsers()
        {
            return GetUsers<UserEntity>(0);
        }

        /// <summary>
        /// Lists only UserType 0 accounts flagged IsLockedOut = 1, so roles are never listed.
        /// Database errors reach the caller.
        /// </summary>
        public override string[] GetUsersLocked()
        {
            var dataRows = DataSource.GetData($"select Name from {DataSource.SQLTablePrefix}UserSecurity where UserType = 0 and IsLockedOut = 1").Rows;

            var list = new List<string>();

            foreach (DataRow row in dataRows)
            {
                list.Add(row["Name"].ToString());
            }

            return list.ToArray();
        }

        public override bool IsRepositoryEmpty(Guid repositoryID)
        {
            // Connections of this type are not counted, so a repository holding only them reports
            // as empty.
            const string sql = "select 1 from {0}Connections where RepositoryID = @RepositoryID and ConnectionType != 92;";
            var parameters = new[] { DataSource.CreateParameter("@RepositoryID", DataSource.GetGuidValue(repositoryID)) };

            return DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), parameters) == null;
        }

        /// <summary>
        /// Forces the next GetUser call to query the database. UpdateUserSettings calls it after
        /// its commit.
        /// </summary>
        public override void ResetUserCache()
        {
            cachedUserEntity = null;
        }

        /// <summary>
        /// Inserts or updates one group after rejecting a name clash with another group. A
        /// duplicate returns Failed after rollback and an error dialog, and so does an exception.
        /// Otherwise the result is Inserted or Updated, depending on whether a row with the group's
        /// ID already existed.
        /// </summary>
        public override SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // A duplicate is another group with the same name but a different ID, so
                        // renaming a group to its own name passes.
                        if (GroupInfoIsDuplicate(groupInfo, dbTransaction))
                        {
                            DataSource.Rollback(dbTransaction);
                            UIService.ShowErrorMessage(MsgResources.TheGroupAlreadyExists);
                            return SaveDataRowResult.Failed;
                        }

                        // The existence check runs on the transaction, after the duplicate test,
                        // and decides both which statement runs and which result is returned.
                        var update = GroupInfoExists(groupInfo, dbTransaction);

                        if (update)
                        {
                            UpdateGroupInfo(groupInfo, dbTransaction);
                        }
                        else
                        {
                            AddGroupInfo(groupInfo, dbTransaction);
                        }

                        dbTransaction.Commit();
                        return update ? SaveDataRowResult.Updated : SaveDataRowResult.Inserted;
                    }
                    catch (Exception e)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(e);
                        UIService.ShowValidationMessage(MsgResources.UnableToSaveTheGroupCrLfCrLf + e.Message);
                        return SaveDataRowResult.Failed;
                    }
                }
            }
        }

        /// <summary>
        /// UpdatePersonalConnections catches and reports its own errors, so true here means the
        /// update was attempted, not that it committed. False comes only from a failed creation of
        /// the internal user.
        /// </summary>
        public override bool SavePersonalConnections(string content)
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                // With no user ID yet, an internal user is created and security is reloaded, so
                // UserInfoID exists before the update.
                if (!CreateInternalUserInfo())
                {
                    return false;
                }

                SecurityManager.LoadSecurity(DataSource);
            }

            UpdatePersonalConnections(content);

            return true;
        }

        /// <summary>
        /// Saves a repository by ID and creates it when missing. A name already used by a different
        /// repository stops the save with an error dialog and Failed. A new repository also gets a
        /// root connection in the same transaction, so both rows commit or neither does. Exceptions
        /// roll back, are logged and give Failed.
        /// </summary>
        public override SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // A repository with the same name and a different ID blocks the save. This
                        // check runs before the upsert.
                        if (RepositoryNameExists(repository, dbTransaction))
                        {
                            DataSource.Rollback(dbTransaction);
                            UIService.ShowErrorMessage(MsgResources.TheRepositoryAlreadyExists);
                            return SaveDataRowResult.Failed;
                        }

                        // UpsertRepository returns true for a row that already existed, which maps
                        // straight to Updated in the return below.
                        var update = UpsertRepository(repository, dbTransaction);

                        // A newly inserted repository gets a root connection in the same
                        // transaction, locked by default when the settings say so.
                        if (!update)
                        {
                            var root = Connection.CreateRoot();

                            if (DataSourceManager.DataSourceSettings.IsLockedDownByDefault)
                            {
                                root.Security.RoleOverride = SecurityRoleOverride.Lock;
                            }

                            // The root goes through the data source's regular connection save with
                            // SecurityProviderManager.Provider, and is stored under the new
                            // repository's ID rather than the data source's current repository.
                            DataSource.SaveConnections(new[] { root }, dbTransaction, SecurityProviderManager.Provider, repository.ID);
                        }

                        dbTransaction.Commit();
                        return update ? SaveDataRowResult.Updated : SaveDataRowResult.Inserted;
                    }
                    catch (Exception e)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(e);
                        return SaveDataRowResult.Failed;
                    }
                }
            }
        }

        /// <summary>
        /// Saves a role according to the SaveRoleElement flags. Any value other than All first
        /// handles the Repository flag alone through SaveUserRepository, in its own transaction. If
        /// no other flag remains, that result is returned. Otherwise, and always for All, the
        /// account and security rows are upserted and the group memberships replaced in one
        /// transaction, with the result based on whether the role's security row existed.
        /// </summary>
        public override SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            // Partial saves handle the repository flag in its own transaction. If any other flag
            // remains, the full role save below also runs.
            if (saveElement != SaveRoleElement.All)
            {
                var saveResult = SaveDataRowResult.Failed;
                if ((saveElement & SaveRoleElement.Repository) == SaveRoleElement.Repository)
                {
                    saveResult = SaveUserRepository(role);
                    // Subtracting the flag clears it because the bit is known to be set at this
                    // point.
                    saveElement -= SaveRoleElement.Repository;
                }

                // Examples: Repository alone saves only the repository list and returns its
                // result. Repository plus another flag saves the list, then runs the full save
                // below, whose result is returned. None skips both saves and returns Failed.
                if (saveElement == SaveRoleElement.None)
                {
                    return saveResult;
                }
            }

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var update = UpsertRole(role, dbTransaction);
                        // Memberships are replaced after the upsert inside the same transaction,
                        // so a failure in either step leaves the old role rows and group links in
                        // place.
                        SaveRoleInfoGroups(role, userGroupInfos, dbTransaction);

                        dbTransaction.Commit();
                        return update ? SaveDataRowResult.Updated : SaveDataRowResult.Inserted;
                    }
                    catch (Exception e)
                    {
                        DataSource.Rollback(dbTransaction);
                        Parent.LogError(e);
                        UIService.ShowValidationMessage(MsgResources.UnableToSaveRole + Environment.NewLine + Environment.NewLine + e.Message);
                        return SaveDataRowResult.Failed;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all group links of a role. Every UserGroupInfo row for its security ID is
        /// deleted, then one row is inserted per group given, so a null or empty array leaves the
        /// role in no group. Errors are not caught here and decide the caller's transaction. The
        /// return value is always true.
        /// </summary>
        public bool SaveRoleInfoGroups(RoleEntity role, Guid[] userGroupInfos, IDbTransaction dbTransaction)
        {
            var sql = $"delete from {DataSource.SQLTablePrefix}UserGroupInfo where UserInfoID = ?";
            var id = role.UserSecurity.ID;
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(id))
                             };

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);

            AddUserGroupInfos(id, userGroupInfos, dbTransaction);

            return true;
        }

        /// <summary>
        /// Applies the same replace-all as SaveRoleInfoGroups, keyed by the user's security ID.
        /// Subclasses may override it.
        /// </summary>
        public virtual bool SaveUserInfoGroups(UserEntity user, Guid[] userGroupInfos, IDbTransaction dbTransaction)
        {
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@UserInfoID", DataSource.GetGuidValue(user.UserSecurity.ID))
                             };
            DataSource.ExecuteNonQuery($"delete from {DataSource.SQLTablePrefix}UserGroupInfo where UserInfoID = ?", dbTransaction, parameters);

            AddUserGroupInfos(user.UserSecurity.ID, userGroupInfos, dbTransaction);

            return true;
        }

        public override void SaveUserSettings()
        {
            // Unlike SavePersonalConnections, security is not reloaded after creating the user.
            if (!SecurityManager.UserInfoID.HasValue)
            {
                if (!CreateInternalUserInfo())
                {
                    return;
                }
            }

            UpdateUserSettings();
        }

        public override void SetCachedUserOverrides(string value)
        {
            // Without a cached user there is nothing to update.
            if (cachedUserEntity == null)
            {
                return;
            }

            cachedUserEntity.UserAccount.ConnectionOverrides = value;
        }

        /// <summary>
        /// UpdateUserSecurity writes AuthenticationType only for types in the data source's
        /// supported list. This class's list contains WindowsUser alone.
        /// </summary>
        public override ServerUserType[] SupportedServerUserTypes()
        {
            return new[]
                   {
                       ServerUserType.WindowsUser
                   };
        }

        /// <summary>
        /// Updates the account row by ID. The column list, and with it the parameter list, depends
        /// on IsUserMustChangePasswordAtNextLogonSupported. In both forms the parameters follow the
        /// SET order and the ID comes last, for the WHERE marker. FullName is recomputed through
        /// GetFullName, and the creation columns are left as they were.
        /// </summary>
        public virtual void UpdateUserAccount(UserEntity user, IDbTransaction dbTransaction)
        {
            string sql;
            IDbDataParameter[] parameters;

            if (IsUserMustChangePasswordAtNextLogonSupported)
            {
                sql = $@"update {DataSource.SQLTablePrefix}UserAccount 
set
    FullName = ?, IsTemplate = ?, Email = ?, Data = ?, UserSettings = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ?, UserMustChangePasswordAtNextLogon = ?
where ID = ?";
                parameters = new[]
                             {
                                 DataSource.CreateParameter("@FullName", GetFullName(user)),
                                 DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                                 DataSource.CreateParameter("@Email", user.UserAccount.Email),
                                 DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                                 DataSource.CreateParameter("@UserSettings", user.UserSecurity.GetProtectUserSettings()),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", user.UserAccount.UserMustChangePasswordAtNextLogon),
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID))
                             };
            }
            else
            {
                sql = $@"update {DataSource.SQLTablePrefix}UserAccount 
set
    FullName = ?, IsTemplate = ?, Email = ?, Data = ?, UserSettings = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ?
where ID = ?";
                parameters = new[]
                             {
                                 DataSource.CreateParameter("@FullName", GetFullName(user)),
                                 DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                                 DataSource.CreateParameter("@Email", user.UserAccount.Email),
                                 DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                                 DataSource.CreateParameter("@UserSettings", user.UserSecurity.GetProtectUserSettings()),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID))
                             };
            }

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// If we failed to contact the database, prompt the user for offline password
        /// </summary>
        /// <returns>true if OK</returns>
        public override bool ValidateOfflinePassword(SecurityInfo securityInfo)
        {
            // Automatic always passes. Always requires security info and a prompt. Any other
            // setting fails.
            switch (ConnectionManager.DataSourceSettings.PromptForOfflinePassword)
            {
                case PromptForOfflinePassword.Automatic:
                    return true;
                case PromptForOfflinePassword.Always:
                    if (securityInfo == null)
                    {
                        return false;
                    }
                    // PromptOfflinePassword returns true in this class. Subclasses may override it
                    // to decide differently.
                    return PromptOfflinePassword(securityInfo);
                default:
                    return false;
            }
        }

        /// <summary>
        /// An empty name fails without a message. The backslash rule applies only to new users, so
        /// an existing name containing a backslash can still be saved. Any other name passes.
        /// </summary>
        public override bool ValidateUserName(string userName, bool integratedSecurity, bool isNew)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            // For a new user without integrated security, a backslash name is rejected.
            if (!integratedSecurity && userName.Contains("\\") && isNew)
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsInvalidUseTheWindowsAuthentication);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs one statement and records failures in failedCommands instead of throwing, so a
        /// sequence of statements can carry on. A SqlException is rethrown only when its Number is
        /// in errorCodes. Every other failure is logged at debug level, and its SQL text is added
        /// when a list was given. For example, with errorCodes {5, 7} an error numbered 5 escapes
        /// and one numbered 9 is recorded. ShowFailedCommandsWarning displays such a list.
        /// </summary>
        internal void ExecuteNonQueryWithFailedCommands(string sql, IDbConnection dbConnection, IDbTransaction dbTransaction, List<string> failedCommands, params int[] errorCodes)
        {
            try
            {
                // Without a transaction the command runs on the plain connection.
                if (dbTransaction == null)
                {
                    DataSource.ExecuteNonQuery(sql, dbConnection);
                }
                else
                {
                    DataSource.ExecuteNonQuery(sql, dbTransaction);
                }
            }
            catch (SqlException ex)
            {
                //Check if we must never ignore the exception
                if (!errorCodes.IsNullOrEmpty() && errorCodes.Contains(ex.Number))
                {
                    throw;
                }
                else
                {
                    LogManager.LogDebugErrorWithoutErrorHandling(ex);
                    failedCommands?.Add(sql);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebugErrorWithoutErrorHandling(ex);
                failedCommands?.Add(sql);
            }
        }

        /// <summary>
        /// Returns its input unchanged. GetUser queries with both the name and this alias, so a
        /// subclass can return another name that should match the same login.
        /// </summary>
        internal virtual string GetNameAlias(string user)
        {
            return user;
        }

        internal virtual bool PromptOfflinePassword(SecurityInfo securityInfo)
        {
            return true;
        }

        /// <summary>
        /// Brings the user's UserRole rows in line with the custom roles of its custom security
        /// object, inside the caller's transaction. A null user, a null transaction or no custom
        /// security object leave the rows untouched. At the end, any row neither in the custom list
        /// nor flagged IsDomain is deleted, and domain rows survive as non-custom.
        /// </summary>
        internal virtual void UpdateUserRole(UserEntity user, IDbTransaction dbTransaction)
        {
            if (user == null)
            {
                return;
            }

            if (dbTransaction == null)
            {
                return;
            }

            // Without a custom security object the role links are left untouched.
            var security = user.UserSecurity.GetCustomSecurityObject();

            if (security == null)
            {
                return;
            }

            //Update the role with IsCustom = 0 which are not in the list
            var sql = "update {0}UserRole set IsCustom = 0, ModifiedDate = {1} where UserID = @UserID and IsCustom = 1;";
            // The date is the SQL expression from SQLGetUtcDate formatted into the text, so these
            // rows get the server's clock. Most other writes in this class pass DateTime.UtcNow
            // from the client instead.
            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLGetUtcDate),
                                       dbTransaction,
                                       new[]
                                       {
                                           DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID))
                                       });

            //Prepare a command that check if the Role exists
            sql = "select 1 from {0}UserRole where UserID = @UserID and RoleID = @RoleID";
            // The prepared commands must share the transaction's connection and transaction,
            // otherwise they could block on or miss the uncommitted update above.
            var selectCommand = DataSource.CreateDbCommand(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction.Connection);
            selectCommand.Transaction = dbTransaction;
            selectCommand.Parameters.Add(DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            // The role parameter starts with a throwaway Guid so the command can be prepared. The
            // real value is set per role in the loop.
            var selectCommandRoleParameter = DataSource.CreateParameter("@RoleID", DataSource.GetGuidValue(Guid.NewGuid()));
            selectCommand.Parameters.Add(selectCommandRoleParameter);
            // Preparing once lets the loop re-run the three commands with only the role value
            // changed between passes.
            DataSource.PrepareDbCommand(selectCommand);

            //Prepare a command that updates the Role
            sql = "update {0}UserRole set IsCustom = 1, ModifiedDate = {1} where UserID = @UserID and RoleID = @RoleID and IsCustom = 0";
            var updateCommand = DataSource.CreateDbCommand(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLGetUtcDate), dbTransaction.Connection);
            updateCommand.Transaction = dbTransaction;
            updateCommand.Parameters.Add(DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            var updateCommandRoleParameter = DataSource.CreateParameter("@RoleID", DataSource.GetGuidValue(Guid.NewGuid()));
            updateCommand.Parameters.Add(updateCommandRoleParameter);
            DataSource.PrepareDbCommand(updateCommand);

            //Prepare a command that inserts the Role
            sql = "INSERT INTO {0}UserRole (UserID, RoleID, IsCustom, CreationDate) VALUES (@UserID, @RoleID, 1, {1});";
            var insertCommand = DataSource.CreateDbCommand(string.Format(sql, DataSource.SQLTablePrefix, DataSource.SQLGetUtcDate), dbTransaction.Connection);
            insertCommand.Transaction = dbTransaction;
            insertCommand.Parameters.Add(DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            var insertCommandRoleParameter = DataSource.CreateParameter("@RoleID", DataSource.GetGuidValue(Guid.NewGuid()));
            insertCommand.Parameters.Add(insertCommandRoleParameter);
            DataSource.PrepareDbCommand(insertCommand);

            //Loop the roleList to save it
            foreach (var role in security.CustomRoles)
            {
                // Worked example: rows A and B are custom and CustomRoles holds B and C. The first
                // update makes A and B non-custom. In the loop, B exists and is made custom again,
                // and C is missing and is inserted as custom. The final delete then removes A
                // unless it is a domain row. A repeated role finds its row already custom, so the
                // update matches nothing.
                selectCommandRoleParameter.Value = DataSource.GetGuidValue(role);
                updateCommandRoleParameter.Value = DataSource.GetGuidValue(role);
                insertCommandRoleParameter.Value = DataSource.GetGuidValue(role);

                //Does the role already exists
                if (selectCommand.ExecuteScalar() == null)
                {
                    insertCommand.ExecuteNonQuery();
                }
                else
                {
                    updateCommand.ExecuteNonQuery();
                }
            }

            //Delete the role with IsCustom = 0 and IsDomain = 0 all roles that was not processed
            sql = "delete from {0}UserRole where UserID = @UserID and IsCustom = 0 and IsDomain = 0;";
            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix),
                                       dbTransaction,
                                       new[]
                                       {
                                           DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserSecurity.ID))
                                       });
        }

        protected static string GetFullName(UserEntity user)
        {
            // Roles (UserType 1) keep the stored full name. Users get "First Last", or whichever
            // part is present.
            if (user.UserSecurity.UserType == 1)
            {
                return user.UserAccount.FullName;
            }

            // If both parts are empty, the result is whatever LastName holds, which may be null or
            // empty.
            var fullName = user.UserProfile.FirstName;

            // ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
            if (string.IsNullOrEmpty(fullName))
            {
                fullName = user.UserProfile.LastName;
            }
            else if (!string.IsNullOrEmpty(user.UserProfile.LastName))
            {
                // Example: FirstName "Ann" and LastName "Lee" give "Ann Lee"; an empty FirstName
                // gives "Lee".
                fullName = $"{fullName} {user.UserProfile.LastName}";
            }

            return fullName;
        }

        protected void AddGroupInfo(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            // Only ID, Name and Description are serialized into Data, so other properties are not
            // stored in the XML.
            var tmpGroupInfo = new GroupInfoEntity()
            {
                ID = groupInfo.ID,
                Name = groupInfo.Name,
                Description = groupInfo.Description,
            };

            // Creation stamps use the client's UTC time and the current logged and Windows user
            // names. The parameters follow the column order of the insert below.
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(groupInfo.ID)),
                                 DataSource.CreateParameter("@Name", groupInfo.Name),
                                 DataSource.CreateParameter("@Description", groupInfo.Description),
                                 DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@CreatedByUserName", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@Data", tmpGroupInfo.ToXml()),
                             };
            DataSource.ExecuteNonQuery($"INSERT INTO {DataSource.SQLTablePrefix}GroupInfo (ID, Name, Description, CreationDate, CreatedByLoggedUserName, CreatedByUserName, Data) VALUES (?, ?, ?, ?, ?, ?, ?);", dbTransaction, parameters);
        }

        /// <summary>
        /// Inserts one UserGroupInfo row per group ID, each with a new random link ID and its own
        /// UtcNow stamp.
        /// </summary>
        protected void AddUserGroupInfos(Guid userInfoID, Guid[] userGroupInfos, IDbTransaction dbTransaction)
        {
            // A null or empty array inserts nothing. Following the delete in SaveRoleInfoGroups or
            // SaveUserInfoGroups, that leaves no memberships at all.
            if (userGroupInfos.IsNullOrEmpty())
            {
                return;
            }

            foreach (var groupInfoID in userGroupInfos)
            {
                var parameters = new[]
                                 {
                                     DataSource.CreateParameter("@ID", DataSource.GetGuidValue(Guid.NewGuid())),
                                     DataSource.CreateParameter("@UserInfoID", userInfoID),
                                     DataSource.CreateParameter("@GroupInfoID", groupInfoID),
                                     DataSource.CreateParameter("@CreationDate", DateTime.UtcNow)
                                 };
                DataSource.ExecuteNonQuery($"INSERT INTO {DataSource.SQLTablePrefix}UserGroupInfo (ID, UserInfoID, GroupInfoID, CreationDate) VALUES (?, ?, ?, ?)", dbTransaction, parameters);
            }
        }

        /// <summary>
        /// Loads the users or roles of one UserType, optionally limited to a single ID, and builds
        /// each row into T together with its account and profile parts. Every entity passes through
        /// MigrateUser. It returns null when unsupported and an empty array when no row matches.
        /// The query runs on the connection opened here, outside any transaction.
        /// </summary>
        protected virtual T[] GetUsers<T>(int userType, Guid? userId = null) where T : UserEntity
        {
            if (!IsSupported)
            {
                return null;
            }

            var query = GetUsersSQL(userId);
            var list = new List<T>();

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                // The parameter order must match the `?` markers in GetUsersSQL: user type,
                // excluded authentication type, then the optional user ID.
                var parameters = new List<IDbDataParameter>()
                                 {
                                     DataSource.CreateParameter("@UserType", userType),
                                     DataSource.CreateParameter("@AuthenticationType", (int)ServerUserType.Application),
                                 };

                if (userId != null)
                {
                    parameters.Add(DataSource.CreateParameter("@UserId", DataSource.GetGuidValue(userId.Value)));
                }

                var rows = DataSource.GetData(query, parameters.ToArray(), dbConnection).Rows;

                foreach (DataRow row in rows)
                {
                    var securityEntity = UserSecurityEntity.ToEntity(row);
                    var userAccountEntity = UserAccountEntity.ToEntity(row);
                    var userProfileEntity = IsUserProfileSupported ? UserProfileEntity.ToEntity(row) : new UserProfileEntity
                                                                                                       {
                                                                                                           ID = securityEntity.ID
                                                                                                       };

                    // T must have a constructor taking (UserAccountEntity, UserSecurityEntity,
                    // UserProfileEntity), or Activator throws at runtime.
                    var user = (T)Activator.CreateInstance(typeof(T), userAccountEntity, securityEntity, userProfileEntity);
                    // As in GetUser, migration changes only the in-memory entity, never the stored
                    // row.
                    MigrateUser(user);
                    list.Add(user);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Builds the query that GetUsers runs. List queries report only whether
        /// ConnectionOverrides and PersonalConnections are set: they return the literal '[VALUE]'
        /// or NULL, never the stored text. GetConnectionOverrides and GetPrivateConnections read
        /// the content itself.
        /// </summary>
        protected virtual string GetUsersSQL(Guid? userId = null)
        {
            // `{0}` is an extra column slot. When only one user is requested, the whole list is
            // replaced by `a.*, s.*, p.*` if that is supported.
            var sql = @"case when a.ConnectionOverrides is null then null else '[VALUE]' end as ConnectionOverrides,
    case when a.PersonalConnections is null then null else '[VALUE]' end as PersonalConnections,
    a.ID, a.FullName, a.IsTemplate, a.Email, a.IsOwner, a.Data, a.SecurityKey, a.ResetTwoFactor, a.PasswordFormat, a.UserMustChangePasswordAtNextLogon,
    s.Name, s.UserType, s.IsAdministrator, s.IsEnabled, s.IsLockedOut, s.Departments, s.SecurityKey, s.AccountSettings, s.CanAdd, s.CanDelete, s.CanEdit, s.CustomSecurity, s.CanAddCredentials, s.CanAddDataEntry, s.CanEditCredentials, s.CanEditDataEntry, s.CanDeleteCredentials, s.CanDeleteDataEntry, s.UPN, s.AuthenticationType, s.LoginEmail, s.Repositories, s.HasAccessRDM, s.HasAccessPVM, s.HasAccessWeb, s.HasAccessWebLogin, s.HasAccessLauncher, s.UserLicenceTypeMode,
    p.FirstName, p.LastName, p.CompanyName, p.Phone, p.Fax, p.State, p.Address, p.CountryCode, p.CountryName, p.GravatarEmail, p.SubscribeToNewsletter, p.UserID, p.Workphone, p.CellPhone, p.JobTitle, p.Department, p.Serial, p.Culture{0}";

            var where = string.Empty;

            // `{0}` is the column list, `{1}` the optional ID filter and `{2}` the table prefix.
            // Users whose AuthenticationType is Application are excluded; a NULL type is still
            // included.
            var sqlTemplate = @"
SELECT
    {0},
    p.ID as 'UserProfile.ID'
FROM {2}UserAccount a
    INNER JOIN {2}UserSecurity s ON a.ID = s.ID
    LEFT OUTER JOIN {2}UserProfile p ON p.UserID = a.ID
WHERE s.UserType = ? AND (s.AuthenticationType IS NULL OR s.AuthenticationType != ?){1}";

            // With a user ID, if full columns are not supported, the `{0}` slot in sql is never
            // filled. Only the list path runs string.Format on it.
            if (userId != null)
            {
                if (IsUserAccountSupported)
                {
                    sql = "a.*, s.*, p.*";
                }
                where = " and a.ID = ?";
            }
            else
            {
                if (IsLicensesSupported)
                {
                    // Example: with licenses supported the column list ends with ', p.Culture,
                    // s.Assigned', otherwise with ', p.Culture'.
                    sql = string.Format(sql, ", s.Assigned");
                }
                else
                {
                    sql = string.Format(sql, string.Empty);
                }
            }

            // Example: a single-user call with full columns supported gives 'SELECT a.*, s.*, p.*,
            // p.ID as ...' ending in 'WHERE s.UserType = ? AND (...) and a.ID = ?'. Its three
            // markers match the order in which GetUsers adds its parameters.
            return string.Format(sqlTemplate, sql, where, DataSource.SQLTablePrefix);
        }

        /// <summary>
        /// True when a group row with this ID exists. The check goes through the transaction, so a
        /// row inserted earlier in it counts.
        /// </summary>
        protected virtual bool GroupInfoExists(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", groupInfo.ID)
                             };
            return DataSource.ExecuteScalar<object>($"SELECT 1 FROM {DataSource.SQLTablePrefix}GroupInfo WHERE ID = ?", dbTransaction, parameters) != null;
        }

        protected virtual bool GroupInfoIsDuplicate(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@Name", groupInfo.Name),
                                 DataSource.CreateParameter("@ID", groupInfo.ID)
                             };
            return DataSource.ExecuteScalar<object>($"SELECT 1 FROM {DataSource.SQLTablePrefix}GroupInfo WHERE Name = ? AND ID <> ?", dbTransaction, parameters) != null;
        }

        /// <summary>
        /// Inserts the account row with both the creation and the modification stamps set to now
        /// and to the current Windows and logged user names. UserMustChangePasswordAtNextLogon is
        /// included only when supported, giving 13 columns and markers instead of 12. The parameter
        /// order follows the column list exactly.
        /// </summary>
        protected virtual void InsertUserAccount(UserEntity user, IDbTransaction dbTransaction)
        {
            string sql;
            IDbDataParameter[] parameters;

            if (IsUserMustChangePasswordAtNextLogonSupported)
            {
                sql = $"INSERT INTO {DataSource.SQLTablePrefix}UserAccount (ID, FullName, IsTemplate, Email, Data, UserSettings, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName, UserMustChangePasswordAtNextLogon) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
                parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID)),
                                 DataSource.CreateParameter("@FullName", GetFullName(user)),
                                 DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                                 DataSource.CreateParameter("@Email", user.UserAccount.Email),
                                 DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                                 DataSource.CreateParameter("@UserSettings", user.UserSecurity.GetProtectUserSettings()),
                                 DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@CreatedByUserName", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@UserMustChangePasswordAtNextLogon", user.UserAccount.UserMustChangePasswordAtNextLogon),
                             };
            }
            else
            {
                sql = $"INSERT INTO {DataSource.SQLTablePrefix}UserAccount (ID, FullName, IsTemplate, Email, Data, UserSettings, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
                parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID)),
                                 DataSource.CreateParameter("@FullName", GetFullName(user)),
                                 DataSource.CreateParameter("@IsTemplate", user.UserAccount.IsTemplate),
                                 DataSource.CreateParameter("@Email", user.UserAccount.Email),
                                 DataSource.CreateParameter("@Data", user.GetMetaData().ToXml()),
                                 DataSource.CreateParameter("@UserSettings", user.UserSecurity.GetProtectUserSettings()),
                                 DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@CreatedByUserName", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                             };
            }

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// Inserts the profile row, whose Name column takes the security name rather than a profile
        /// field. Example: with both phone and job-title support the columns gain ', Workphone,
        /// CellPhone, JobTitle, Department' and the markers gain ', ?, ?, ?, ?'. That gives 19
        /// markers for the 15 base parameters plus the 4 added ones.
        /// </summary>
        protected virtual void InsertUserProfile(UserEntity user, IDbTransaction dbTransaction)
        {
            // Doubled braces survive interpolation as `{1}` and `{2}` for the later Format. `{0}`
            // is not in the text, so the prefix argument there is ignored.
            var sqlTemplate = $"INSERT INTO {DataSource.SQLTablePrefix}UserProfile (ID, UserID, Name, FirstName, LastName, CompanyName, Phone, Fax, State, Address, CountryCode, CountryName, GravatarEmail, CreationDate, Culture{{1}}) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?{{2}});";

            var parameters = new List<IDbDataParameter>()
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserProfile.ID)),
                                 DataSource.CreateParameter("@UserID", DataSource.GetGuidValue(user.UserProfile.UserID)),
                                 DataSource.CreateParameter("@Name", ToDBString(user.UserSecurity.Name, 100)),
                                 DataSource.CreateParameter("@FirstName", ToDBString(user.UserProfile.FirstName, 100)),
                                 DataSource.CreateParameter("@LastName", ToDBString(user.UserProfile.LastName, 100)),
                                 DataSource.CreateParameter("@CompanyName", ToDBString(user.UserProfile.CompanyName, 100)),
                                 DataSource.CreateParameter("@Phone", ToDBString(user.UserProfile.Phone, 50)),
                                 DataSource.CreateParameter("@Fax", ToDBString(user.UserProfile.Fax, 50)),
                                 DataSource.CreateParameter("@State", ToDBString(user.UserProfile.State, 50)),
                                 DataSource.CreateParameter("@Address", ToDBString(user.UserProfile.Address, 100)),
                                 DataSource.CreateParameter("@CountryCode", ToDBString(user.UserProfile.CountryCode, 5)),
                                 DataSource.CreateParameter("@CountryName", ToDBString(user.UserProfile.CountryName, 100)),
                                 DataSource.CreateParameter("@GravatarEmail", ToDBString(user.UserProfile.GravatarEmail, 100)),
                                 DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@Culture", ToDBString(user.UserProfile.Culture, 15))
                             };

            // Extra columns and their markers are appended in the same order as their parameters,
            // because `?` binds by position.
            var extraColumn = string.Empty;
            var extraParameterMarkers = string.Empty;

            if (IsUserProfilePhoneNumbersSupported)
            {
                extraColumn = ", Workphone, CellPhone";
                extraParameterMarkers = ", ?, ?";
                parameters.Add(DataSource.CreateParameter("@Workphone", ToDBString(user.UserProfile.Workphone, 50)));
                parameters.Add(DataSource.CreateParameter("@CellPhone", ToDBString(user.UserProfile.CellPhone, 50)));
            }

            if (IsUserProfileJobTitleSupported)
            {
                extraColumn = extraColumn + ", JobTitle, Department";
                extraParameterMarkers = extraParameterMarkers + ", ?, ?";
                parameters.Add(DataSource.CreateParameter("@JobTitle", ToDBString(user.UserProfile.JobTitle, 200)));
                parameters.Add(DataSource.CreateParameter("@Department", ToDBString(user.UserProfile.Department, 200)));
            }

            var sql = string.Format(sqlTemplate, DataSource.SQLTablePrefix, extraColumn, extraParameterMarkers);
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Inserts the security row with 22 base columns, matched by 22 parameters. LoginEmail,
        /// Repositories, Assigned and UserLicenceTypeMode are added when each is supported, for at
        /// most 26. The creation and modification stamps are both now, and an empty UPN is stored
        /// as NULL.
        /// </summary>
        protected virtual void InsertUserSecurity(UserEntity user, IDbTransaction dbTransaction)
        {
            // Same two-stage template as the profile insert. The optional columns below must be
            // added in the order their markers are appended.
            var sqlTemplate = $"INSERT INTO {DataSource.SQLTablePrefix}UserSecurity (ID, Name, UserType, IsAdministrator, IsEnabled, CanAdd, CanDelete, CanEdit, CustomSecurity, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName, AuthenticationType, HasAccessRDM, HasAccessPVM, HasAccessWeb, HasAccessWebLogin, HasAccessLauncher, UPN{{1}}) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?{{2}});";

            // The enum is boxed here so CreateParameter receives an object instead of a typed
            // enum.
            var userType = (object)user.UserSecurity.ServerUserType;

            var parameters = new List<IDbDataParameter>()
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)),
                                 DataSource.CreateParameter("@Name", user.UserSecurity.Name),
                                 DataSource.CreateParameter("@UserType", user.UserSecurity.UserType),
                                 DataSource.CreateParameter("@IsAdministrator", user.UserSecurity.IsAdministrator),
                                 DataSource.CreateParameter("@IsEnabled", user.UserSecurity.IsEnabled),
                                 DataSource.CreateParameter("@CanAdd", user.UserSecurity.CanAdd),
                                 DataSource.CreateParameter("@CanDelete", user.UserSecurity.CanDelete),
                                 DataSource.CreateParameter("@CanEdit", user.UserSecurity.CanEdit),
                                 DataSource.CreateParameter("@CustomSecurity", user.UserSecurity.GetProtectCustomSecurity()),
                                 DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@CreatedByUserName", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@CreatedByLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@AuthenticationType", userType),
                                 DataSource.CreateParameter("@HasAccessRDM", user.UserSecurity.HasAccessRDM),
                                 DataSource.CreateParameter("@HasAccessPVM", user.UserSecurity.HasAccessPVM),
                                 DataSource.CreateParameter("@HasAccessWeb", user.UserSecurity.HasAccessWeb),
                                 DataSource.CreateParameter("@HasAccessWebLogin", user.UserSecurity.HasAccessWebLogin),
                                 DataSource.CreateParameter("@HasAccessLauncher", user.UserSecurity.HasAccessLauncher),
                                 DataSource.CreateParameter("@UPN", (object)(string.IsNullOrEmpty(user.UserSecurity.UPN) ? null : user.UserSecurity.UPN))
                             };

            var extraColumn = string.Empty;
            var extraParameterMarkers = string.Empty;

            // LoginEmail is trimmed, and empty or whitespace-only input is stored as NULL rather
            // than an empty string.
            if (IsLoginEmailSupported)
            {
                var loginEmail = string.Empty;
                if (!string.IsNullOrEmpty(user.UserSecurity.LoginEmail))
                {
                    loginEmail = user.UserSecurity.LoginEmail.Trim();
                }

                extraColumn += ", LoginEmail";
                extraParameterMarkers += ", ?";
                parameters.Add(DataSource.CreateParameter("@LoginEmail", !string.IsNullOrEmpty(loginEmail) ? loginEmail : (object)DBNull.Value));
            }

            if (IsRepositorySupported)
            {
                extraColumn += ", Repositories";
                extraParameterMarkers += ", ?";
                parameters.Add(DataSource.CreateParameter("@Repositories", user.UserSecurity.Repositories));
            }

            if (IsLicensesSupported)
            {
                extraColumn += ", Assigned";
                extraParameterMarkers += ", ?";
                parameters.Add(DataSource.CreateParameter("@Assigned", user.UserSecurity.Assigned));
            }

            if (IsUserLicenceTypeModeSupported)
            {
                extraColumn += ", UserLicenceTypeMode";
                extraParameterMarkers += ", ?";
                parameters.Add(DataSource.CreateParameter("@UserLicencetypeMode", user.UserSecurity.UserLicenceType));
            }
            
            var sql = string.Format(sqlTemplate, DataSource.SQLTablePrefix, extraColumn, extraParameterMarkers);
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// True when a different account, judged by ID, already has exactly this LoginEmail. A null
        /// or empty email never counts as taken, and no query runs for it.
        /// </summary>
        protected bool IsLoginEmailAlreadyInUsed(string userId, string loginEmail)
        {
            if (string.IsNullOrEmpty(loginEmail))
            {
                return false;
            }

            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@LoginEmail", loginEmail),
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(userId))
                             };

            return DataSource.ExecuteScalar<object>($"select 1 from {DataSource.SQLTablePrefix}UserSecurity where LoginEmail = ? and ID <> ?;", parameters) != null;
        }

        protected virtual void MigrateUser(UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            //No migration for Role
            if (user is RoleEntity)
            {
                return;
            }

            //Version prior to 12.1.4.0 have a SQL Server user type to "UserBasedSQL". Don't exist anymore in this version (removed in 12.1.8.0).
            //SQL 2012 cause incompatibility issue with AlwaysOn, replaced by SQLAzure that use domain as option.
            if (user.UserSecurity.ServerUserType == ServerUserType.SQLAzure_AD)
            {
                // The old SQLAzure_AD type is mapped to WindowsUser when a user is loaded. Roles
                // are skipped.
                user.UserSecurity.ServerUserType = ServerUserType.WindowsUser;
                user.UserSecurity.IsServerUserTypeAssumed = false;
            }
        }

        /// <summary>
        /// Shared catch handling for repository saves: it rolls back, logs, shows the save-failed
        /// message with the exception text and returns Failed.
        /// </summary>
        protected SaveDataRowResult ProcessUnableToSaveRepository(IDbTransaction dbTransaction, Exception e)
        {
            DataSource.Rollback(dbTransaction);
            Parent.LogError(e);
            UIService.ShowValidationMessage(MsgResources.UnableToSaveTheUserInTheDatabaseCrLfCrLf + e.Message);
            return SaveDataRowResult.Failed;
        }

        /// <summary>
        /// Shared catch handling for user saves, used here by SaveUserRepository and
        /// SaveUserSerials. It always rolls back first, then picks the message from the kind of
        /// exception.
        /// </summary>
        protected SaveDataRowResult ProcessUnableToSaveUserInfo(IDbTransaction dbTransaction, Exception e, List<string> failedCommands = null)
        {
            DataSource.Rollback(dbTransaction);

            var exception = e as SqlException;
            // Error 2601 with "LoginEmail" in the message is treated as a duplicate login email
            // and gets its own message.
            if (exception != null && exception.Number == 2601 && exception.Message.Contains("LoginEmail"))
            {
                UIService.ShowValidationMessage(MsgResources.UnableToSaveUserDuplicateLoginEmail);
                return SaveDataRowResult.Updated;
            }

            Parent.LogError(e);
            var errorMessage = DataSource.GetProcessUnableToSaveUserInfoMesage(e);
            // The collected failed commands are cleared so no warning about them appears after a
            // rollback.
            failedCommands?.Clear();
            UIService.ShowValidationMessage(errorMessage + " " + e.Message);
            return SaveDataRowResult.Failed;
        }

        /// <summary>
        /// A role is a UserSecurity row of UserType 1, so a user row with the same ID does not
        /// count.
        /// </summary>
        protected virtual bool RoleExists(RoleEntity role, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserSecurity where ID = ? and UserType = 1";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(role.UserSecurity.ID))
                             };

            return (DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null);
        }

        /// <summary>
        /// Writes only the Repositories list and the modifier stamps of one security row, on its
        /// own connection and transaction. SaveRole uses it for the Repository flag. Errors go
        /// through ProcessUnableToSaveUserInfo.
        /// </summary>
        protected virtual SaveDataRowResult SaveUserRepository(UserEntity user)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var sql = $"update {DataSource.SQLTablePrefix}UserSecurity set Repositories = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ? where ID = ?;";
                        var parameters = new[]
                                         {
                                             DataSource.CreateParameter("@Repositories", user.UserSecurity.Repositories),
                                             DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                             DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                             DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                             DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)),
                                         };
                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
                        dbTransaction.Commit();
                        return SaveDataRowResult.Updated;
                    }
                    catch (Exception e)
                    {
                        return ProcessUnableToSaveUserInfo(dbTransaction, e);
                    }
                }
            }
        }

        /// <summary>
        /// Has the same shape as SaveUserRepository, but writes the Assigned column instead of
        /// Repositories.
        /// </summary>
        protected virtual SaveDataRowResult SaveUserSerials(UserEntity user)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var sql = $"UPDATE {DataSource.SQLTablePrefix}UserSecurity SET Assigned = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ? WHERE ID = ?;";
                        var parameters = new[]
                                         {
                                             DataSource.CreateParameter("@Assigned", user.UserSecurity.Assigned),
                                             DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                             DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                             DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                             DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)),
                                         };

                        DataSource.ExecuteNonQuery(sql, dbTransaction, parameters);

                        dbTransaction.Commit();
                        return SaveDataRowResult.Updated;
                    }
                    catch (Exception e)
                    {
                        return ProcessUnableToSaveUserInfo(dbTransaction, e);
                    }
                }
            }
        }

        protected void ShowFailedCommandsWarning(List<string> failedCommands)
        {
            // Nothing is shown for an empty list, or when saving failed commands is disabled.
            if (failedCommands.IsNullOrEmpty<string>())
            {
                return;
            }

            if (DisableSaveFailedCommands)
            {
                return;
            }

            // Commands are joined one per line and then each line is tab-indented for the message.
            var failedCommandsString = failedCommands.ToList().Aggregate((string p, string n) => p + Environment.NewLine + n);
            // Example: the commands 'A' and 'B' become a tab and 'A', a newline, then a tab and
            // 'B'. A command that spans two lines gets both of its lines indented.
            failedCommandsString = "\t" + failedCommandsString.Replace(Environment.NewLine, Environment.NewLine + "\t");
            var message = MsgResources.SaveSuccessfulButCommandsFailed + "\r\r" + failedCommandsString + "\r\r" + MsgResources.PleaseMakeSureUserHasRequiredPrivileges;
            UIService.ShowAsteriskMessage(message);
        }

        /// <summary>
        /// Updates a group in one of two forms. With user account support, it matches by ID and
        /// rewrites Name, Description, the modifier stamps and the reduced Data XML. Without it, it
        /// matches the old name stored in OriginalName and changes only Name and Description. A
        /// null group writes nothing.
        /// </summary>
        protected void UpdateGroupInfo(GroupInfoEntity groupInfo, IDbTransaction dbTransaction)
        {
            if (groupInfo == null)
            {
                return;
            }

            string sql;
            IDbDataParameter[] parameters;

            if (IsUserAccountSupported)
            {
                //Remove unused properties for optimization
                GroupInfoEntity tmpGroupInfo = new GroupInfoEntity
                                               {
                                                   Name = groupInfo.Name,
                                                   Description = groupInfo.Description,
                                                   ID = groupInfo.ID,
                                               };

                sql = $"update {DataSource.SQLTablePrefix}GroupInfo set Name = ?, Description = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ?, Data = ? where ID = ?;";
                parameters = new[]
                             {
                                 DataSource.CreateParameter("@Name", groupInfo.Name),
                                 DataSource.CreateParameter("@Description", groupInfo.Description),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@Data", tmpGroupInfo.ToXml()),
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(groupInfo.ID))
                             };
            }
            else
            {
                sql = $"update {DataSource.SQLTablePrefix}GroupInfo set Name = ?, Description = ? where Name = ?;";
                parameters = new[] { DataSource.CreateParameter("@Name", groupInfo.Name), DataSource.CreateParameter("@Description", groupInfo.Description), DataSource.CreateParameter("@OldName", groupInfo.OriginalName) };
            }

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        /// <summary>
        /// Updates the profile row by profile ID with the 11 base fields, plus the phone and
        /// job-title pairs when supported. Example with both: 15 SET markers and the WHERE marker,
        /// so 16 parameters with the ID last. Unlike the insert, the profile Name column is not
        /// written.
        /// </summary>
        protected virtual void UpdateUserProfile(UserEntity user, IDbTransaction dbTransaction)
        {
            var sqlTemplate = $"update {DataSource.SQLTablePrefix}UserProfile set FirstName = ?, LastName = ?, CompanyName = ?, Phone = ?, Fax = ?, State = ?, Address = ?, CountryCode = ?, CountryName = ?, GravatarEmail = ?, Culture = ?{{1}} where ID = ?;";

            var parameters = new List<IDbDataParameter>();
            parameters.Add(DataSource.CreateParameter("@FirstName", ToDBString(user.UserProfile.FirstName, 100)));
            parameters.Add(DataSource.CreateParameter("@LastName", ToDBString(user.UserProfile.LastName, 100)));
            parameters.Add(DataSource.CreateParameter("@CompanyName", ToDBString(user.UserProfile.CompanyName, 100)));
            parameters.Add(DataSource.CreateParameter("@Phone", ToDBString(user.UserProfile.Phone, 50)));
            parameters.Add(DataSource.CreateParameter("@Fax", ToDBString(user.UserProfile.Fax, 50)));
            parameters.Add(DataSource.CreateParameter("@State", ToDBString(user.UserProfile.State, 50)));
            parameters.Add(DataSource.CreateParameter("@Address", ToDBString(user.UserProfile.Address, 100)));
            parameters.Add(DataSource.CreateParameter("@CountryCode", ToDBString(user.UserProfile.CountryCode, 5)));
            parameters.Add(DataSource.CreateParameter("@CountryName", ToDBString(user.UserProfile.CountryName, 100)));
            parameters.Add(DataSource.CreateParameter("@GravatarEmail", ToDBString(user.UserProfile.GravatarEmail, 100)));
            parameters.Add(DataSource.CreateParameter("@Culture", ToDBString(user.UserProfile.Culture, 15)));

            var extraParameterMarkers = string.Empty;

            if (IsUserProfilePhoneNumbersSupported)
            {
                extraParameterMarkers += ", Workphone = ?, CellPhone = ?";
                parameters.Add(DataSource.CreateParameter("@Workphone", ToDBString(user.UserProfile.Workphone, 50)));
                parameters.Add(DataSource.CreateParameter("@CellPhone", ToDBString(user.UserProfile.CellPhone, 50)));
            }

            if (IsUserProfileJobTitleSupported)
            {
                extraParameterMarkers += ", JobTitle = ?, Department = ?";
                parameters.Add(DataSource.CreateParameter("@JobTitle", ToDBString(user.UserProfile.JobTitle, 200)));
                parameters.Add(DataSource.CreateParameter("@Department", ToDBString(user.UserProfile.Department, 200)));
            }

            var sql = string.Format(sqlTemplate, DataSource.SQLTablePrefix, extraParameterMarkers);

            // The ID binds to the trailing WHERE marker, so it must be added after the optional
            // columns.
            parameters.Add(DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserProfile.ID)));
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Updates the security row by ID. Roles also get their Name rewritten, while users may
        /// instead get AuthenticationType and LoginEmail. Repositories, Assigned and
        /// UserLicenceTypeMode follow for both when supported, and the ID is appended last.
        /// </summary>
        protected virtual void UpdateUserSecurity(UserEntity user, IDbTransaction dbTransaction)
        {
            var sqlTemplate = $"update {DataSource.SQLTablePrefix}UserSecurity set IsAdministrator = ?, CanAdd = ?, CanDelete = ?, CanEdit = ?, IsEnabled = ?, CustomSecurity = ?, ModifiedDate = ?, ModifiedUserName = ?, ModifiedLoggedUserName = ?, HasAccessRDM = ?, HasAccessPVM = ?, HasAccessWeb = ?, HasAccessWebLogin = ?, HasAccessLauncher = ?, UPN = ?{{1}} where ID = ?;";

            var parameters = new List<IDbDataParameter>();
            parameters.AddRange(new[]
                                {
                                    DataSource.CreateParameter("@IsAdministrator", user.UserSecurity.IsAdministrator),
                                    DataSource.CreateParameter("@CanAdd", user.UserSecurity.CanAdd),
                                    DataSource.CreateParameter("@CanDelete", user.UserSecurity.CanDelete),
                                    DataSource.CreateParameter("@CanEdit", user.UserSecurity.CanEdit),
                                    DataSource.CreateParameter("@IsEnabled", user.UserSecurity.IsEnabled),
                                    DataSource.CreateParameter("@CustomSecurity", user.UserSecurity.GetProtectCustomSecurity()),
                                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                    DataSource.CreateParameter("@HasAccessRDM", user.UserSecurity.HasAccessRDM),
                                    DataSource.CreateParameter("@HasAccessPVM", user.UserSecurity.HasAccessPVM),
                                    DataSource.CreateParameter("@HasAccessWeb", user.UserSecurity.HasAccessWeb),
                                    DataSource.CreateParameter("@HasAccessWebLogin", user.UserSecurity.HasAccessWebLogin),
                                    DataSource.CreateParameter("@HasAccessLauncher", user.UserSecurity.HasAccessLauncher),
                                    DataSource.CreateParameter("@UPN", user.UserSecurity.UPN)
                                });

            // UserType 1 is used here and in RoleExists for roles. Only roles may rename through
            // this update.
            var update = user.UserSecurity.UserType == 1;

            var extraParameterMarkers = string.Empty;

            if (update)
            {
                extraParameterMarkers += ", Name = ?";
                parameters.Add(DataSource.CreateParameter("@Name", user.UserSecurity.Name));
            }
            else
            {
                // AuthenticationType is written only when the data source lists the type as
                // supported.
                if (this.IsAuthenticationTypeSupported)
                {
                    var supportedTypes = DataSource.Security.SupportedServerUserTypes();
                    if (!supportedTypes.IsNullOrEmpty() && supportedTypes.Contains(user.UserSecurity.ServerUserType))
                    {
                        // Plain assignment works here because this is the first optional column on
                        // the user path. The later steps append to it with +=.
                        extraParameterMarkers = ", AuthenticationType = ?";
                        parameters.Add(DataSource.CreateParameter("@AuthenticationType", user.UserSecurity.ServerUserType));
                    }
                }

                if (IsLoginEmailSupported)
                {
                    extraParameterMarkers += ", LoginEmail = ?";
                    // An empty or whitespace-only email is stored as DBNull. Any other value is
                    // written exactly as given.
                    object loginEmail = !user.UserSecurity.LoginEmail.IsNullOrEmptyTrim() ? user.UserSecurity.LoginEmail : (object)DBNull.Value;
                    parameters.Add(DataSource.CreateParameter("@LoginEmail", loginEmail));
                }
            }

            if (IsRepositorySupported)
            {
                extraParameterMarkers += ", Repositories = ?";
                parameters.Add(DataSource.CreateParameter("@Repositories", user.UserSecurity.Repositories));
            }

            if (IsLicensesSupported)
            {
                extraParameterMarkers += ", Assigned = ?";
                parameters.Add(DataSource.CreateParameter("@Assigned", user.UserSecurity.Assigned));
            }

            if (IsUserLicenceTypeModeSupported)
            {
                extraParameterMarkers += ", UserLicenceTypeMode = ?";
                parameters.Add(DataSource.CreateParameter("@UserLicenceTypeMode", user.UserSecurity.UserLicenceType));
            }

            var sql = string.Format(sqlTemplate, DataSource.SQLTablePrefix, extraParameterMarkers);

            // The ID is added last because it binds to the final `?` in the WHERE clause.
            parameters.Add(DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID)));
            DataSource.ExecuteNonQuery(sql, dbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Returns true when the account was inserted and false when it was updated, the opposite
        /// sense of UpsertRepository.
        /// </summary>
        protected virtual bool UpsertUserAccount(UserEntity user, IDbTransaction dbTransaction)
        {
            if (UserAccountExists(user, dbTransaction))
            {
                UpdateUserAccount(user, dbTransaction);
                return false;
            }

            InsertUserAccount(user, dbTransaction);
            return true;
        }

        /// <summary>
        /// Chooses update or insert by whether a profile row with user.UserProfile.ID is visible in
        /// the transaction. The outcome is not reported to the caller.
        /// </summary>
        protected virtual void UpsertUserProfile(UserEntity user, IDbTransaction dbTransaction)
        {
            if (UserProfileExists(user, dbTransaction))
            {
                UpdateUserProfile(user, dbTransaction);
            }
            else
            {
                InsertUserProfile(user, dbTransaction);
            }
        }

        /// <summary>
        /// Makes the same choice for the security row, keyed by user.UserSecurity.ID. Unlike
        /// RoleExists, this check ignores UserType.
        /// </summary>
        protected virtual void UpsertUserSecurity(UserEntity user, IDbTransaction dbTransaction)
        {
            if (UserSecurityExists(user, dbTransaction))
            {
                UpdateUserSecurity(user, dbTransaction);
            }
            else
            {
                InsertUserSecurity(user, dbTransaction);
            }
        }

        /// <summary>
        /// This exists check and the two below run on the caller's transaction, so rows inserted
        /// earlier in the same unit are found.
        /// </summary>
        protected virtual bool UserAccountExists(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserAccount where ID = ?";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserAccount.ID))
                             };

            return (DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null);
        }

        protected virtual bool UserProfileExists(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserProfile where ID = ?";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserProfile.ID))
                             };

            return (DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null);
        }

        protected virtual bool UserSecurityExists(UserEntity user, IDbTransaction dbTransaction)
        {
            var sql = @"select 1 from {0}UserSecurity where ID = ?";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(user.UserSecurity.ID))
                             };

            return (DataSource.ExecuteScalar<object>(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters) != null);
        }

        /// <summary>
        /// Loads repository rows on its own connection, filtered by ID only when repositoryID is a
        /// non-empty Guid string.
        /// </summary>
        private RepositoryEntity[] GetRepositories(string repositoryID)
        {
            var repos = new List<RepositoryEntity>();

            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                var parameters = new List<IDbDataParameter>();

                // A missing or non-Guid ID loads all repositories.
                var repoIDIsSet = (!string.IsNullOrEmpty(repositoryID) && repositoryID.IsGuid());

                // Example: with an ID the query becomes 'select * from <prefix>Repository where ID
                // = @RepositoryID;'. Without one, every row of the table is read.
                var query = @"select * from {0}Repository{1};";

                var whereQuery = string.Empty;
                if (repoIDIsSet)
                {
                    whereQuery = @" where ID = @RepositoryID";
                    parameters.Add(DataSource.CreateParameter("@RepositoryID", DataSource.GetGuidValue(repositoryID)));
                }

                query = string.Format(query, DataSource.SQLTablePrefix, whereQuery);

                var reader = DataSource.GetData(query, parameters.ToArray(), dbConnection);

                foreach (DataRow row in reader.Rows)
                {
                    repos.Add(RepositoryEntity.ToEntity(row));
                }

                return repos.ToArray();
            }
        }

        /// <summary>
        /// Inserts a repository with the creation and modification dates both set to now. Image
        /// bytes are stored as DBNull when IsNullOrEmpty reports them so. Settings are stored as
        /// DBNull when absent, and as their XML otherwise.
        /// </summary>
        private void InsertRepository(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            var sql = $"INSERT INTO {DataSource.SQLTablePrefix}Repository (ID, Name, Description, ImageBytes, ImageName, IsAllowedOffline, RepositorySettings, CreationDate, ModifiedDate, ModifiedUserName, ModifiedLoggedUserName) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID)),
                                 DataSource.CreateParameter("@Name", repository.Name),
                                 DataSource.CreateParameter("@Description", repository.Description),
                                 DataSource.CreateParameter("@ImageBytes", DbType.Binary, (repository.ImageBytes.IsNullOrEmpty() ? (object)DBNull.Value : repository.ImageBytes)),
                                 DataSource.CreateParameter("@ImageName", ToDBString(repository.ImageName)),
                                 DataSource.CreateParameter("@IsAllowedOffline", repository.IsAllowedOffline),
                                 DataSource.CreateParameter("@RepositorySettings", DbType.String, repository.RepositorySettings == null ? (object)DBNull.Value : repository.RepositorySettings.ToXML()),
                                 DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUserName", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName))
                             };

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        private bool RepositoryExists(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            if (repository == null)
            {
                return false;
            }

            var sql = $"SELECT 1 FROM {DataSource.SQLTablePrefix}Repository WHERE ID = ?";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID))
                             };
            return DataSource.ExecuteScalar<object>(sql, dbTransaction, parameters) != null;
        }

        /// <summary>
        /// True when a different repository already carries this name, so re-saving a repository
        /// under its own name passes. A null repository never clashes.
        /// </summary>
        private bool RepositoryNameExists(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            if (repository == null)
            {
                return false;
            }

            var sql = $"SELECT 1 FROM {DataSource.SQLTablePrefix}Repository WHERE ID <> ? AND Name = ?";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID)),
                                 DataSource.CreateParameter("@Name", repository.Name)
                             };
            return DataSource.ExecuteScalar<object>(sql, dbTransaction, parameters) != null;
        }

        /// <summary>
        /// Writes the personal connections text and a fresh random PersonalConnectionCacheID for
        /// SecurityManager.UserInfoID in one transaction. Errors roll back, are logged and shown,
        /// and are not passed back to the caller.
        /// </summary>
        private void UpdatePersonalConnections(string content)
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                //Open the connection (if the connection was not open)
                DataSource.OpenConnection(dbConnection);

                //Define the Database Transaction
                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        var sql = $@"
UPDATE {DataSource.SQLTablePrefix}UserAccount
SET PersonalConnections = ?,
    PersonalConnectionCacheID = ?
WHERE ID = ?;";
                        var parameters = new[]
                                         {
                                             DataSource.CreateParameter("@PersonalConnections", content),
                                             DataSource.CreateParameter("@PersonalConnectionCacheID", DataSource.GetGuidValue(Guid.NewGuid())),
                                             DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID))
                                         };
                        DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
                        dbTransaction.Commit();
                    }
                    catch (Exception e)
                    {
                        Rollback(dbTransaction);
                        Parent.LogError(e, false);
                        UIService.ShowValidationMessage(MsgResources.UnableToSavePersonalConnectionsCrLfCrLf + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites every editable repository field and the modifier stamps by ID, leaving the
        /// creation date as it is. A null repository writes nothing.
        /// </summary>
        private void UpdateRepository(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            if (repository == null)
            {
                return;
            }

            var sql = $"UPDATE {DataSource.SQLTablePrefix}Repository SET Name = ?, Description = ?, ImageBytes = ?, ImageName = ?, IsAllowedOffline = ?, RepositorySettings = ?, ModifiedDate = ?, ModifiedUsername = ?, ModifiedLoggedUserName = ? WHERE ID = ?;";
            var parameters = new[]
                             {
                                 DataSource.CreateParameter("@Name", repository.Name),
                                 DataSource.CreateParameter("@Description", repository.Description),
                                 DataSource.CreateParameter("@ImageBytes", DbType.Binary, repository.ImageBytes.IsNullOrEmpty() ? (object)DBNull.Value : repository.ImageBytes),
                                 DataSource.CreateParameter("@ImageName", ToDBString(repository.ImageName)),
                                 DataSource.CreateParameter("@IsAllowedOffline", repository.IsAllowedOffline),
                                 DataSource.CreateParameter("@RepositorySettings", DbType.String, repository.RepositorySettings == null ? (object)DBNull.Value : repository.RepositorySettings.ToXML()),
                                 DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                                 DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                                 DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                                 DataSource.CreateParameter("@ID", DataSource.GetGuidValue(repository.ID))
                             };

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), dbTransaction, parameters);
        }

        private void UpdateUserSettings()
        {
            using (var dbConnection = DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(dbConnection);

                using (var dbTransaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // Settings are protected with the user ID as input. Guid.Empty is used
                        // when no ID is set.
                        var userSettings = UserSecurityEntity.ProtectUserInformation(SecurityManager.UserInfoID ?? Guid.Empty, SecurityManager.CustomSecurity.UserSettingsValue);
                        var parameters = new[]
                                         {
                                             DataSource.CreateParameter("@UserSettings", userSettings),
                                             DataSource.CreateParameter("@ID", DataSource.GetGuidValue(SecurityManager.UserInfoID))
                                         };
                        // Only UserSettings is written here. Neither the modifier stamps nor any
                        // other account column change.
                        DataSource.ExecuteNonQuery($"UPDATE {DataSource.SQLTablePrefix}UserAccount SET UserSettings = ? WHERE ID = ?;", dbTransaction, parameters);
                        dbTransaction.Commit();
                        // The cache is cleared after the commit so the next GetUser reads the new
                        // settings.
                        ResetUserCache();
                    }
                    catch (Exception e)
                    {
                        Rollback(dbTransaction);
                        Parent.LogError(e, false);
                        UIService.ShowValidationMessage(MsgResources.UnableToSaveUser + "\r\n\r\n" + e.Message);
                    }
                }
            }
        }

        private bool UpsertRepository(RepositoryEntity repository, IDbTransaction dbTransaction)
        {
            // The result is true when the row already existed, so callers read it as "updated".
            if (RepositoryExists(repository, dbTransaction))
            {
                UpdateRepository(repository, dbTransaction);
                return true;
            }

            InsertRepository(repository, dbTransaction);
            return false;
        }

        /// <summary>
        /// The account row is upserted first, then the security row. The return value follows the
        /// role security row only.
        /// </summary>
        private bool UpsertRole(RoleEntity role, IDbTransaction dbTransaction)
        {
            // The account row is checked by the account ID, and the role row by the security ID
            // with UserType 1. The two checks are independent, so a role that has an account but
            // no security row gets an account update followed by a security insert.
            if (UserAccountExists(role, dbTransaction))
            {
                UpdateUserAccount(role, dbTransaction);
            }
            else
            {
                InsertUserAccount(role, dbTransaction);
            }

            if (RoleExists(role, dbTransaction))
            {
                UpdateUserSecurity(role, dbTransaction);
                return true;
            }

            InsertUserSecurity(role, dbTransaction);
            return false;
        }

        #endregion
    }
}
