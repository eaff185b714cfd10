namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Reads the result of an RDP session's Connect.
    /// </summary>
    public static class RDPHelper
    {
        /// <summary>
        /// The class of FreeRDP's connect errors, in the high 16 bits of a code.
        /// </summary>
        private const int ConnectErrorClass = 0x0002;

        /// <summary>
        /// The error that a Connect result stands for: 0 is no error, a FreeRDP connect error
        /// (class 2 in the high 16 bits, code in the low 16 bits) is mapped by its code, and
        /// anything else is UNKNOWN.
        /// </summary>
        public static ConnectError GetConnectError(int status)
        {
            if (status == 0)
            {
                return ConnectError.None;
            }

            if ((status >> 16) != ConnectErrorClass)
            {
                return ConnectError.UNKNOWN;
            }

            switch (status & 0xFFFF)
            {
                case 0x0004: // DNS error
                case 0x0005: // DNS name not found
                    return ConnectError.DNS_NAME_NOT_FOUND;
                case 0x0006: // connect failed
                case 0x000D: // transport failed
                    return ConnectError.CONNECT_FAILED;
                case 0x0009: // authentication failed
                case 0x0014: // logon failure
                case 0x0015: // wrong password
                case 0x001B: // no or missing credentials
                    return ConnectError.AUTHENTICATION_FAILED;
                case 0x000C: // security negotiation failed
                    return ConnectError.REDIRECTION_REQUIRES_NLA_ENABLED;
                default:
                    return ConnectError.UNKNOWN;
            }
        }
    }
}
