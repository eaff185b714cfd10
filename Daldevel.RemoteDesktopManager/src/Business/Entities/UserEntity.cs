/*
 * Groups a user's account, security and profile records under one identifier and flattens them
 * into the metadata used for listings. Create makes a user with empty parts and stamps one new
 * Guid on all of them through SetNewID. GetMetaData and ToString read across the parts, so none of
 * the three may be null when they are called.
 */
using System;
using Daldevel.Sessions.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A user of a data source: its account, its security and its profile, which share one ID.
    /// </summary>
    [Serializable]
    public class UserEntity
    {
        /// <summary>
        /// Each part starts empty, and its ID keeps whatever default its own type gives until
        /// SetNewID runs.
        /// </summary>
        public UserEntity()
            : this(new UserAccountEntity(), new UserSecurityEntity(), new UserProfileEntity())
        {
        }

        public UserEntity(UserAccountEntity userAccount, UserSecurityEntity userSecurity, UserProfileEntity userProfile)
        {
            this.UserAccount = userAccount;
            this.UserSecurity = userSecurity;
            this.UserProfile = userProfile;
        }

        public UserAccountEntity UserAccount { get; set; }

        public UserProfileEntity UserProfile { get; set; }

        public UserSecurityEntity UserSecurity { get; set; }

        /// <summary>
        /// A new user with a new ID for all its parts.
        /// </summary>
        public static UserEntity Create()
        {
            var user = new UserEntity();
            user.SetNewID();
            return user;
        }

        public UserMetaData GetMetaData()
        {
            // The ID, full name and e-mail come from the account, while the name and user type
            // come from the security part.
            return new UserMetaData
            {
                ID = this.UserAccount.ID,
                Name = this.UserSecurity.Name,
                FullName = this.UserAccount.FullName,
                Email = this.UserAccount.Email,
                UserType = this.UserSecurity.UserType
            };
        }

        public override string ToString()
        {
            return this.UserSecurity.Name;
        }

        protected void SetNewID()
        {
            var id = Guid.NewGuid();
            this.UserAccount.ID = id;
            this.UserSecurity.ID = id;
            this.UserProfile.ID = id;
            this.UserProfile.UserID = id;
        }
    }
}
