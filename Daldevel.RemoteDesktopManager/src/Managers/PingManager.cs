using System.Net.NetworkInformation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Whether the network can be reached.
    /// </summary>
    public static class PingManager
    {
        /// <summary>
        /// Whether a network interface other than the loopback is up.
        /// </summary>
        public static bool GetIsNetworkAvailable()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (NetworkInformationException ex)
            {
                LogManager.LogDebug(ex);
                return true;
            }
        }
    }
}
