using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Picks free ports at random for the port generator.
    /// </summary>
    public static class PortManager
    {
        /// <summary>
        /// The ports 0 to 1023, kept for the common services.
        /// </summary>
        public const int LastWellKnownPort = 1023;

        /// <summary>
        /// The ports 1024 to 49151, registered for particular programs; the ones above are the
        /// dynamic or private ports.
        /// </summary>
        public const int LastRegisteredPort = 49151;

        public const int MaxPort = 65535;

        /// <summary>
        /// How many ports one generation offers.
        /// </summary>
        public const int PortCount = 10;

        /// <summary>
        /// The ports that the entries of the current data source connect to.
        /// </summary>
        public static int[] GetPortsUsedByConnections()
        {
            return (ConnectionService.Connections ?? new Business.Connection[0])
                .Select(GetPort)
                .Where(port => port > 0)
                .Distinct()
                .OrderBy(port => port)
                .ToArray();
        }

        /// <summary>
        /// One random port from fromValue to toValue, as RandomPorts picks them; with
        /// checkPortInUse, none that a program of this machine listens on. -1 when there is none.
        /// </summary>
        public static int RandomPort(int fromValue, int toValue, bool excludeWellKnownPorts, bool excludeRegisteredPorts, bool excludeSessionsPorts, int[] excludedCustomPorts, bool checkPortInUse)
        {
            var excluded = (excludedCustomPorts ?? new int[0]).ToList();
            if (checkPortInUse)
            {
                excluded.AddRange(GetPortsInUse());
            }

            var ports = Pick(fromValue, toValue, !excludeWellKnownPorts, !excludeRegisteredPorts, !excludeSessionsPorts, excluded.ToArray(), 1);
            return ports.Length == 0 ? -1 : ports[0];
        }

        /// <summary>
        /// Up to PortCount distinct ports from min to max, in increasing order; none when min is
        /// above max. Well-known and registered ports are left out unless asked for, the ports
        /// of the other entries unless includePortsUsedByOtherSessions, and excludedPorts always.
        /// </summary>
        public static int[] RandomPorts(int min, int max, bool includeWellKnownPorts, bool includeRegisteredPorts, bool includePortsUsedByOtherSessions, int[] excludedPorts)
        {
            return Pick(min, max, includeWellKnownPorts, includeRegisteredPorts, includePortsUsedByOtherSessions, excludedPorts, PortCount);
        }

        /// <summary>
        /// The TCP and UDP ports that programs of this machine listen on.
        /// </summary>
        private static IEnumerable<int> GetPortsInUse()
        {
            try
            {
                var properties = IPGlobalProperties.GetIPGlobalProperties();
                return properties.GetActiveTcpListeners().Concat(properties.GetActiveUdpListeners()).Select(endPoint => endPoint.Port).ToArray();
            }
            catch (NetworkInformationException ex)
            {
                LogManager.LogSilentError(ex);
                return new int[0];
            }
        }

        private static int[] Pick(int min, int max, bool includeWellKnownPorts, bool includeRegisteredPorts, bool includePortsUsedByOtherSessions, int[] excludedPorts, int count)
        {
            min = Math.Max(1, min);
            max = Math.Min(MaxPort, max);
            if (!includeWellKnownPorts)
            {
                min = Math.Max(min, LastWellKnownPort + 1);
            }

            var excluded = new HashSet<int>(excludedPorts ?? new int[0]);
            if (!includePortsUsedByOtherSessions)
            {
                excluded.UnionWith(GetPortsUsedByConnections());
            }

            var candidates = Enumerable.Range(min, Math.Max(0, max - min + 1))
                .Where(port => includeRegisteredPorts || port <= LastWellKnownPort || port > LastRegisteredPort)
                .Where(port => !excluded.Contains(port))
                .ToList();

            var ports = new List<int>();
            using (var random = RandomNumberGenerator.Create())
            {
                var bytes = new byte[4];
                while (ports.Count < count && candidates.Count > 0)
                {
                    random.GetBytes(bytes);
                    var index = (int)(BitConverter.ToUInt32(bytes, 0) % (uint)candidates.Count);
                    ports.Add(candidates[index]);
                    candidates[index] = candidates[candidates.Count - 1];
                    candidates.RemoveAt(candidates.Count - 1);
                }
            }

            ports.Sort();
            return ports.ToArray();
        }

        /// <summary>
        /// The port an entry connects to; 0 when its type has none or it can't be read.
        /// </summary>
        private static int GetPort(Business.Connection connection)
        {
            try
            {
                return connection.HostPort;
            }
            catch (Exception ex) when (ex is NullReferenceException || ex is InvalidCastException || ex is FormatException)
            {
                return 0;
            }
        }
    }
}
