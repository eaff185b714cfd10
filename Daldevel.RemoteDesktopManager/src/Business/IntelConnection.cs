using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a hardware management (Intel AMT) entry: the computer, the port of its
    /// management service (0 for none) and the credentials.
    /// </summary>
    [Serializable]
    public class IntelConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public IntelConnection Clone()
        {
            return (IntelConnection)this.MemberwiseClone();
        }
    }
}
