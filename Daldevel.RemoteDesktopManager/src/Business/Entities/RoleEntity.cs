using System;
using Daldevel.Sessions.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A role: stored like a user, with UserType 1.
    /// </summary>
    [Serializable]
    public class RoleEntity : UserEntity
    {
        public RoleEntity()
        {
            this.UserSecurity.UserType = 1;
        }

        public RoleEntity(UserAccountEntity userAccount, UserSecurityEntity userSecurity, UserProfileEntity userProfile)
            : base(userAccount, userSecurity, userProfile)
        {
        }

        /// <summary>
        /// A new role with a new ID.
        /// </summary>
        public static new RoleEntity Create()
        {
            var role = new RoleEntity();
            role.SetNewID();
            return role;
        }
    }
}
