using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Helpers shared by the entry type descriptors. Hosts are kept as "host" or "host:port";
    /// an IPv6 address takes a port only inside brackets ("[::1]:22").
    /// </summary>
    public static class BusinessHelper
    {
        /// <summary>
        /// Whether the process has ended; a process that can no longer be asked (it was never
        /// started, or belongs to nobody any more) counts as ended.
        /// </summary>
        public static bool HasExited(System.Diagnostics.Process process)
        {
            try
            {
                return process == null || process.HasExited;
            }
            catch (System.InvalidOperationException)
            {
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// "host" and port 22 give "host:22"; a port of 0 or less gives the host unchanged. A
        /// bare IPv6 address is put in brackets before the port is added.
        /// </summary>
        public static string BuildHost(string host, int port)
        {
            if (port <= 0 || string.IsNullOrEmpty(host))
            {
                return host;
            }

            if (host.IndexOf(':') >= 0 && !host.StartsWith("["))
            {
                host = "[" + host + "]";
            }

            return host + ":" + port.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The port of "host:port", or defaultPort when the host carries none.
        /// </summary>
        public static int ExtractPort(this string host, int defaultPort)
        {
            var index = FindPortSeparator(host);
            if (index < 0)
            {
                return defaultPort;
            }

            return int.TryParse(host.Substring(index + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var port) ? port : defaultPort;
        }

        /// <summary>
        /// The port of "host:port", or -1 when the host carries none.
        /// </summary>
        public static int ExtractPort(this string host)
        {
            return ExtractPort(host, -1);
        }

        /// <summary>
        /// The host without its ":port" part; a host without a port is returned unchanged.
        /// </summary>
        public static string TrimPort(this string host)
        {
            var index = FindPortSeparator(host);
            return index < 0 ? host : host.Substring(0, index);
        }

        /// <summary>
        /// The index of the colon that starts the port, or -1. The colons of a bare IPv6 address
        /// and a colon not followed by digits only do not count.
        /// </summary>
        private static int FindPortSeparator(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return -1;
            }

            int index;
            if (host.StartsWith("["))
            {
                var end = host.IndexOf(']');
                if (end < 0 || end + 1 >= host.Length || host[end + 1] != ':')
                {
                    return -1;
                }

                index = end + 1;
            }
            else
            {
                index = host.IndexOf(':');
                if (index < 0 || host.IndexOf(':', index + 1) >= 0)
                {
                    return -1;
                }
            }

            if (index + 1 >= host.Length)
            {
                return -1;
            }

            for (var i = index + 1; i < host.Length; i++)
            {
                if (!char.IsDigit(host[i]))
                {
                    return -1;
                }
            }

            return index;
        }
    }
}
