using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The users of the current data source.
    /// </summary>
    public static class UserManager
    {
        /// <summary>
        /// The users of the current data source, as last read from its security part; none for
        /// data sources without users.
        /// </summary>
        public static UserEntity[] Users { get; set; } = new UserEntity[0];

        /// <summary>
        /// The name of the user with that user-info ID: one of Users, else the user logged in
        /// when it is the current user's ID; the ID itself when no user is known for it, and
        /// empty for no ID.
        /// </summary>
        public static string GetUserNameByUserInfoID(string userInfoID)
        {
            if (string.IsNullOrEmpty(userInfoID))
            {
                return string.Empty;
            }

            if (Guid.TryParse(userInfoID, out var id))
            {
                var user = (Users ?? new UserEntity[0]).FirstOrDefault(u => u?.UserSecurity != null && u.UserSecurity.ID == id);
                if (user != null)
                {
                    return user.UserSecurity.Name;
                }
                if (SecurityManager.UserInfoID == id)
                {
                    return SecurityManager.CurrentLoggedUserName;
                }
            }

            return userInfoID;
        }
    }
}
