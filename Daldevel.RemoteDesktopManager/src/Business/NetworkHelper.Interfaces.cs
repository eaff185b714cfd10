using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The machine's network interfaces, as NetworkHelper reads them.
    /// </summary>
    public static partial class NetworkHelper
    {
        /// <summary>
        /// The name of the first interface that is up, is not a loopback or tunnel, and has a
        /// gateway; when none has a gateway, the first one that is up and not a loopback. Null when
        /// there is none.
        /// </summary>
        public static string GetPrimaryNetworkInterface()
        {
            var candidates = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .ToList();

            var primary = candidates.FirstOrDefault(n => n.GetIPProperties().GatewayAddresses.Count > 0)
                ?? candidates.FirstOrDefault();

            return primary?.Name;
        }

        /// <summary>
        /// The first IPv4 unicast address of the interface so named, as text; null for an empty
        /// name, an unknown interface or one without an IPv4 address.
        /// </summary>
        public static string GetIPv4Address(string networkInterfaceName)
        {
            if (string.IsNullOrEmpty(networkInterfaceName))
            {
                return null;
            }

            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.Name == networkInterfaceName);

            if (networkInterface == null)
            {
                return null;
            }

            var address = networkInterface.GetIPProperties().UnicastAddresses
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);

            return address?.Address.ToString();
        }
    }
}
