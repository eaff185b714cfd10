using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The proxy tunnel section of an entry: the host reached through the proxy (Host, Port,
    /// with Username and Password at the proxy), the proxy itself, and the local end the tunnel
    /// listens on (LocalHost, LocalPort).
    /// </summary>
    [Serializable]
    public class ProxyTunnelConnection
    {
        public string Host { get; set; }

        public string LocalHost { get; set; }

        public int LocalPort { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string ProxyHost { get; set; }

        public int ProxyPort { get; set; }

        public ProxyTunnelType ProxyType { get; set; }

        public string Username { get; set; }

        public ProxyTunnelConnection Clone()
        {
            return (ProxyTunnelConnection)this.MemberwiseClone();
        }
    }
}
