using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The proxy server section of an entry that stands for a remote management server: where
    /// it listens, as other entries' remote commands reach it.
    /// </summary>
    [Serializable]
    public class ProxyServerConnection
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public ProxyServerConnection Clone()
        {
            return (ProxyServerConnection)this.MemberwiseClone();
        }
    }
}
