using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Host resolution and wake-up, through the registered IPingService.
    /// </summary>
    public static class PingService
    {
        public static string LocalIP => Service.LocalIP;

        private static IPingService Service => ServiceLocator.Get<IPingService>();

        /// <summary>
        /// The IP address of the host; null when it does not resolve.
        /// </summary>
        public static string ResolveHostIP(string host)
        {
            return Service.ResolveHostIP(host);
        }

        public static bool WakeUp(Connection connection)
        {
            return Service.WakeUp(connection);
        }
    }
}
