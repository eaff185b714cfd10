/*
 * Forwards random-port requests to the static PortManager with every argument unchanged; by
 * default it asks for 10000 to 65535 with the three exclude flags on, no custom exclusions and
 * checkPortInUse off.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Random free ports, as PortManager picks them.
    /// </summary>
    public class DefaultPortService : IPortService
    {
        public int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false)
        {
            return PortManager.RandomPort(fromValue, toValue, excludeWellKnownPorts, excludeRegisteredPorts, excludeSessionsPorts, excludedCustomPorts, checkPortInUse);
        }
    }
}
