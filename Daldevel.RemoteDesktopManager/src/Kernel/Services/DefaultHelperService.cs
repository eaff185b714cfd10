/*
 * Forwards host-and-port building, port extraction and port trimming to the static BusinessHelper
 * unchanged, keeping no state and adding no checks of its own.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The host and port helpers, as BusinessHelper implements them.
    /// </summary>
    public class DefaultHelperService : IHelperService
    {
        public string BuildHost(string host, int port)
        {
            return BusinessHelper.BuildHost(host, port);
        }

        public int ExtractPort(string host, int defaultPort)
        {
            return BusinessHelper.ExtractPort(host, defaultPort);
        }

        public string TrimPort(string host)
        {
            return BusinessHelper.TrimPort(host);
        }
    }
}
