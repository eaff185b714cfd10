using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a host entry: the computer it stands for and the credentials to reach it.
    /// </summary>
    [Serializable]
    public class HostDetailsConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public HostDetailsConnection Clone()
        {
            return (HostDetailsConnection)this.MemberwiseClone();
        }
    }
}
