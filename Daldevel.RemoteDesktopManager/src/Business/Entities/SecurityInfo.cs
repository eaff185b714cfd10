using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Who may open a data source's offline copy: the user it was made for, the hash of that
    /// user's offline password, and the user's account as it was then.
    /// </summary>
    [Serializable]
    public class SecurityInfo
    {
        public string OfflineHash { get; set; }

        public string OfflineUser { get; set; }

        public UserEntity OfflineUserEntity { get; set; }
    }
}
