using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a remote control entry of that kind: host and credentials.
    /// </summary>
    [Serializable]
    public class DamewareConnection
    {
        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public DamewareConnection Clone()
        {
            return (DamewareConnection)this.MemberwiseClone();
        }
    }
}
