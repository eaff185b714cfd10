/*
 * Reports internet connectivity as always true and gets the primary network interface's IPv4
 * address.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public static partial class NetworkHelper
    {
        public static bool IsInternetConnected => true;

        public static string GetPrimaryIPv4Address()
        {
            return GetIPv4Address(GetPrimaryNetworkInterface());
        }
    }
}
