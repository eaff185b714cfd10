using System;
using Daldevel.RemoteDesktopManager.Business.BaseClasses;

namespace Daldevel.RemoteDesktopManager.Business.Info
{
    /// <summary>
    /// The security key of a user's account: the second factor the user set up.
    /// </summary>
    [Serializable]
    public class SecurityKeyInfo : BaseEntity
    {
        public TwoFactorInfo TwoFactorInfo { get; set; }

        /// <summary>
        /// The ID of the account the key belongs to.
        /// </summary>
        public string UserInfoID { get; set; }
    }
}
