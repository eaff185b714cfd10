using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Random free ports, through the registered IPortService.
    /// </summary>
    public static class PortService
    {
        private static IPortService Service => ServiceLocator.Get<IPortService>();

        /// <summary>
        /// A random port from fromValue to toValue; -1 when none is left (see IPortService).
        /// </summary>
        public static int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false)
        {
            return Service.RandomPort(fromValue, toValue, excludeWellKnownPorts, excludeRegisteredPorts, excludeSessionsPorts, excludedCustomPorts, checkPortInUse);
        }
    }
}
