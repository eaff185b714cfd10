using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What the data source keeps to check the password of a user that signs in with its own
    /// accounts: the hash, its salt and its format.
    /// </summary>
    public class UserLoginData
    {
        public string PasswordHash { get; set; }

        public UserEntityPasswordFormat PasswordFormat { get; set; }

        public string Salt { get; set; }

        public ServerUserType ServerUserType { get; set; }

        public Guid UserID { get; set; }
    }
}
