using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a password safe console entry: the password it signs in with.
    /// </summary>
    [Serializable]
    public class BeyondTrustPasswordSafeConsoleConnection
    {
        public string Password { get; set; }

        public BeyondTrustPasswordSafeConsoleConnection Clone()
        {
            return (BeyondTrustPasswordSafeConsoleConnection)this.MemberwiseClone();
        }
    }
}
