using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The remote commands section of an entry: where the commands for its host (tools, scripts)
    /// are run from. NotDefined leaves the choice to the data source, then to the options.
    /// </summary>
    [Serializable]
    public class RemoteCommandConnection
    {
        /// <summary>
        /// The remote management server to use when the mode is CustomProxyServer.
        /// </summary>
        public string CustomProxyServerHost { get; set; }

        public int CustomProxyServerPort { get; set; }

        /// <summary>
        /// The ID of the proxy server entry to use when the mode is
        /// ExistingProxyServerConnection.
        /// </summary>
        public string ExistingProxyServerConnectionId { get; set; }

        [DefaultValue(RemoteCommandMode.NotDefined)]
        public RemoteCommandMode Mode { get; set; } = RemoteCommandMode.NotDefined;

        public RemoteCommandConnection Clone()
        {
            return (RemoteCommandConnection)this.MemberwiseClone();
        }
    }
}
