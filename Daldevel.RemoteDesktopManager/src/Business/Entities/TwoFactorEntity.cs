using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The second factor that one user of a data source has set up.
    /// </summary>
    public class TwoFactorEntity
    {
        public TwoFactorAuthenticationType AuthenticationType { get; set; }

        public string Data { get; set; }

        public Guid UserInfoID { get; set; }
    }
}
