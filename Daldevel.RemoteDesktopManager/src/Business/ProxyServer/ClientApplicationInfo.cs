using System;

namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    /// <summary>
    /// Who calls a remote management server: this program's version, platform and kind, as the
    /// server is told with each call.
    /// </summary>
    public class ClientApplicationInfo
    {
        public ApplicationPlatform ApplicationPlatform { get; set; }

        public ApplicationSource ApplicationSource { get; set; }

        public Version Version { get; set; }

        public override string ToString()
        {
            return $"{this.ApplicationSource} {this.Version} ({this.ApplicationPlatform})";
        }
    }
}
