using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The RDP section of an entry. The host (with its port) is kept in Connection.Url.
    /// </summary>
    [Serializable]
    public class RDPConnection
    {
        public string Domain { get; set; }

        public string Password { get; set; }

        public RDPType RDPType { get; set; }

        public string UserName { get; set; }

        public RDPConnection Clone()
        {
            return (RDPConnection)this.MemberwiseClone();
        }
    }
}
