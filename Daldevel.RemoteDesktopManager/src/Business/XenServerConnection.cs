using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a XenServer console entry: the server, its port (0 for the default one)
    /// and the credentials that sign in to it.
    /// </summary>
    [Serializable]
    public class XenServerConnection
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public XenServerConnection Clone()
        {
            return (XenServerConnection)this.MemberwiseClone();
        }
    }
}
