/*
 * Declares one method that returns an int port within a range whose bounds default to 10000 and
 * 65535. The call also takes exclusion flags and an optional array of custom ports to skip.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPortService : IService
    {
        int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false); 
    }
}
