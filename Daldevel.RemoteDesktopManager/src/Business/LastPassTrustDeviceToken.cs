using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The token by which LastPass knows this device as trusted for one account.
    /// </summary>
    [Serializable]
    public class LastPassTrustDeviceToken
    {
        public string Token { get; set; }

        public string UserName { get; set; }
    }
}
