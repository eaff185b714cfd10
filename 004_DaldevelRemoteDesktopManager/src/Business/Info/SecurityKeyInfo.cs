using System;

namespace Daldevel.RemoteDesktopManager.Business.Info
{
    /// <summary>
    /// The security key of a user's account: the second factor the user set up.
    /// </summary>
    [Serializable]
    public class SecurityKeyInfo
    {
        public TwoFactorInfo TwoFactorInfo { get; set; }
    }
}
