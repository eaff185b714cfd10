using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Host resolution through the system's resolver, and wake-on-LAN by a magic packet.
    /// </summary>
    public class DefaultPingService : IPingService
    {
        /// <summary>
        /// The first IPv4 address of an interface that is up, other than the loopback; empty when
        /// there is none.
        /// </summary>
        public string LocalIP
        {
            get
            {
                try
                {
                    var address = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                        .Select(a => a.Address)
                        .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                    return address?.ToString() ?? string.Empty;
                }
                catch (NetworkInformationException ex)
                {
                    LogManager.LogSilentError(ex, true);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The host itself when it is an IP address; else its first address (IPv4 first) from
        /// the resolver; null when it does not resolve.
        /// </summary>
        public string ResolveHostIP(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            host = host.Trim();
            if (IPAddress.TryParse(host, out var address))
            {
                return address.ToString();
            }

            try
            {
                var addresses = Dns.GetHostAddresses(host);
                var chosen = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                return chosen?.ToString();
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                LogManager.LogDebug(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the wake-on-LAN magic packet (6 bytes 0xFF, then the MAC 16 times) for the MAC
        /// address of the entry's information, as a UDP broadcast on port 9; false when the entry
        /// has no valid MAC address or the packet could not be sent.
        /// </summary>
        public bool WakeUp(Connection connection)
        {
            var mac = ParseMac(connection?.MetaInformation?.MAC);
            if (mac == null)
            {
                return false;
            }

            var packet = new byte[6 + 16 * 6];
            for (var i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }

            for (var i = 0; i < 16; i++)
            {
                Array.Copy(mac, 0, packet, 6 + i * 6, 6);
            }

            try
            {
                using (var client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, 9));
                }

                return true;
            }
            catch (SocketException ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        private static byte[] ParseMac(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var hex = new string(text.Where(Uri.IsHexDigit).ToArray());
            if (hex.Length != 12)
            {
                return null;
            }

            var mac = new byte[6];
            for (var i = 0; i < 6; i++)
            {
                mac[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return mac;
        }
    }
}
