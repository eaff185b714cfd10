using System;
using System.Data;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The users, roles, groups and vaults of a data source. The base part is that of a store
    /// with no users: the one local user may do everything, and there is nothing to read or
    /// save.
    /// </summary>
    public class SecuritySubDataSource : SubDataSource
    {
        /// <summary>
        /// How the program talks to the store, as shown in the data source information.
        /// </summary>
        public virtual string ConnectionProtocol => string.Empty;

        /// <summary>
        /// The user name the program works as on this data source.
        /// </summary>
        public virtual string CurrentLoggedUserName => SecurityManager.CurrentLoggedUserName;

        public virtual bool DisableSaveFailedCommands => false;

        public virtual bool IsAdministratorChangePasswordAllowed => false;

        public virtual bool IsAuthenticationTypeSupported => false;

        /// <summary>
        /// Whether the current user may change their own password here.
        /// </summary>
        public virtual bool IsChangePasswordAllowed => false;

        public virtual bool IsConnectionSecured => false;

        public virtual bool IsConnectionUserOverrideSupported => false;

        public virtual bool IsContainedDatabaseUserSupported => false;

        public virtual bool IsContentEncryptionSupported => false;

        public virtual bool IsCreateDatabaseLoginSupported => false;

        public virtual bool IsCustomRoleSupported => false;

        public virtual bool IsDatabaseAdministrator => false;

        public virtual bool IsFixSqlLoginSupported => false;

        public virtual bool IsGetRepositoryNameSupported => false;

        public virtual bool IsHasAccessSupported => false;

        public virtual bool IsLicensesSupported => false;

        public virtual bool IsLoginEmailSupported => false;

        public virtual bool IsOfflinePasswordValidationSupported => false;

        public virtual bool IsOfflineTwoFactorSupported => false;

        public virtual bool IsPermissionChangedSupported => false;

        public virtual bool IsPrivateVaultDatabaseSupported => false;

        public virtual bool IsPromptRefreshAllVaultsOnStartupSupported => false;

        public virtual bool IsRepositoryNotificationSupported => false;

        public virtual bool IsRepositorySupported => false;

        public virtual bool IsRepositorySwitchSupported => false;

        public virtual bool IsRoleSupported => this.IsUserRoleSupported;

        public virtual bool IsSecurityGroupSupported => false;

        public virtual bool IsSQLWindowsAuthenticationSupported => false;

        public virtual bool IsSystemAdministrator => false;

        public virtual bool IsTlsOptionSupported => false;

        public virtual bool IsTransferRepositorySupported => false;

        public virtual bool IsUserAccountSupported => false;

        public virtual bool IsUserLicenceTypeModeSupported => false;

        public virtual bool IsUserMustChangePasswordAtNextLogonSupported => false;

        public virtual bool IsUserProfileJobTitleSupported => false;

        public virtual bool IsUserProfilePhoneNumbersSupported => false;

        public virtual bool IsUserProfileSupported => false;

        public virtual bool IsUserRenameSupported => false;

        public virtual bool IsUserRoleSupported => false;

        public virtual bool IsUserTemplateSupported => false;

        public virtual bool IsWindowsAuthenticationSupported => false;

        /// <summary>
        /// What the user is told when the offline copy can't check their password (the sign-in
        /// modes that have none to check); empty when there is nothing to tell.
        /// </summary>
        public virtual string OfflinePasswordValidationWarning => string.Empty;

        /// <summary>
        /// The ID of the current user's account on this data source, when it has one.
        /// </summary>
        public virtual Guid? UserID => SecurityManager.UserInfoID;

        /// <summary>
        /// Changes the password of the user (the current one when null) from the old one; false
        /// when not done, with the server's reason in message when it gave one.
        /// </summary>
        public virtual bool ChangePassword(UserEntity userEntity, System.Security.SecureString oldPassword, System.Security.SecureString newPassword, out string message)
        {
            message = null;
            return false;
        }

        /// <summary>
        /// Re-encrypts every entry with another security provider; false when not done.
        /// </summary>
        public virtual bool ChangeSecurityProvider(ISecurityProvider securityProvider, SecurityProviderConfigurationResult configurationResult)
        {
            return false;
        }

        /// <summary>
        /// Makes the account of the current user when the store has none yet.
        /// </summary>
        public virtual bool CreateInternalUserInfo()
        {
            return false;
        }

        public virtual bool DeleteGroupInfo(Guid groupInfoId)
        {
            return false;
        }

        /// <summary>
        /// Takes a licence away from every user that holds it.
        /// </summary>
        public virtual void DeleteLicenseFromUsers(DataSourceLicense license)
        {
        }

        public virtual bool DeleteRepository(Guid repositoryId, Guid? newRepositoryID)
        {
            return false;
        }

        public virtual bool DeleteRole(RoleEntity role)
        {
            return false;
        }

        /// <summary>
        /// Deletes the user's account (and the server login that belongs to it); false when not
        /// done.
        /// </summary>
        public virtual bool DeleteUser(UserEntity user)
        {
            return false;
        }

        public virtual DataTable GetAllUserGroupInfos()
        {
            return null;
        }

        public virtual string GetConnectionOverrides()
        {
            return null;
        }

        /// <summary>
        /// The hash of the user's entry overrides as the store knows it; without a stored one,
        /// the hash of none.
        /// </summary>
        public virtual string GetConnectionOverridesHash()
        {
            return Daldevel.Utils.StringUtils.GetHashCode32(string.Empty).ToString();
        }

        public virtual GroupInfoEntity[] GetGroupInfos()
        {
            return null;
        }

        public virtual GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            return null;
        }

        public virtual string GetPrivateConnectionCacheID()
        {
            return null;
        }

        public virtual string GetPrivateConnections()
        {
            return null;
        }

        public virtual RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            return null;
        }

        public virtual RepositoryEntity GetRepository(string repositoryID)
        {
            return null;
        }

        /// <summary>
        /// The number of vaults, not counting the default one.
        /// </summary>
        public virtual int GetRepositoryCount()
        {
            var repositories = this.IsRepositorySupported ? this.GetRepositories() : null;
            return repositories == null ? 0 : repositories.Length;
        }

        public virtual RoleEntity[] GetRoles()
        {
            return new RoleEntity[0];
        }

        public virtual TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            return null;
        }

        /// <summary>
        /// The current user's account; null on a store without users.
        /// </summary>
        public virtual UserEntity GetUser()
        {
            return null;
        }

        public virtual UserEntity GetUser(Guid userId)
        {
            return null;
        }

        public virtual int GetUserCount()
        {
            return 0;
        }

        public virtual Guid[] GetUserGroupInfos(Guid userInfoId)
        {
            return new Guid[0];
        }

        /// <summary>
        /// The stored password data of a user that signs in with the data source's own accounts;
        /// null when there is none.
        /// </summary>
        public virtual UserLoginData GetUserLoginData(string userName)
        {
            return null;
        }

        public virtual UserEntity[] GetUsers()
        {
            return new UserEntity[0];
        }

        /// <summary>
        /// The IDs of the users that hold an active subscription.
        /// </summary>
        public virtual Guid[] GetUsersWithSubscription()
        {
            return new Guid[0];
        }

        public virtual string[] GetUsersLocked()
        {
            return new string[0];
        }

        public virtual bool IsRepositoryEmpty(Guid repositoryID)
        {
            return true;
        }

        /// <summary>
        /// Sets a new password without the old one, as an administrator does; false when not done.
        /// </summary>
        public virtual bool ResetPassword(UserEntity user, string newPassword)
        {
            return false;
        }

        public virtual void ResetUserCache()
        {
        }

        public virtual SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            return SaveDataRowResult.Failed;
        }

        public virtual bool SavePersonalConnections(string content)
        {
            return false;
        }

        public virtual SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            return SaveDataRowResult.Failed;
        }

        public virtual SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            return SaveDataRowResult.Failed;
        }

        /// <summary>
        /// Keeps the user's second sign-in step.
        /// </summary>
        public virtual bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            return false;
        }

        /// <summary>
        /// Saves the user (made when new, with its server login when the kind of user has one),
        /// or only the parts named by saveElement, and its security groups.
        /// </summary>
        public virtual SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            return SaveDataRowResult.Failed;
        }

        public virtual void SaveUserSettings()
        {
        }

        public virtual void SetCachedUserOverrides(string value)
        {
        }

        /// <summary>
        /// Marks whether the user must set up the second sign-in step again.
        /// </summary>
        public virtual void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
        }

        public virtual ServerUserType[] SupportedServerUserTypes()
        {
            return new ServerUserType[0];
        }

        /// <summary>
        /// Unlocks the users of those names after too many failed sign-ins.
        /// </summary>
        public virtual SaveDataRowResult UnlockUsers(string[] users)
        {
            return SaveDataRowResult.Failed;
        }

        /// <summary>
        /// Renames the user (and its server login); false when not done.
        /// </summary>
        public virtual bool UpdateUserName(UserEntity user)
        {
            return false;
        }

        /// <summary>
        /// Whether the password gives the offline hash kept with the offline copy.
        /// </summary>
        protected bool ValidateOfflinePassword(string offlineHash, System.Security.SecureString password)
        {
            return AdvancedEncryptionManager.VerifyHashedPassword(offlineHash, Daldevel.Utils.StringUtils.FromSecureString(password));
        }

        /// <summary>
        /// Whether the offline copy may be opened for the user described by the security info.
        /// </summary>
        public virtual bool ValidateOfflinePassword(SecurityInfo securityInfo)
        {
            return true;
        }

        public virtual bool ValidateUserName(string userName, bool integratedSecurity, bool isNew)
        {
            return !string.IsNullOrEmpty(userName);
        }

        /// <summary>
        /// What the user window adds to a save beyond the user itself.
        /// </summary>
        public class SaveUserInfoCustomData
        {
        }

        /// <summary>
        /// For a database whose users have server logins: whether the login is made with the
        /// user, and whether it signs in with the Windows account instead of a password.
        /// </summary>
        public class SaveUserInfoAdvancedCustomData : SaveUserInfoCustomData
        {
            public bool CreateLogin { get; set; } = true;

            public bool IntegratedSecurity { get; set; }
        }
    }
}
