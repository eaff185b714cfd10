/*
 * Holds one log filter string: a wildcard logger pattern with Debug level.
 */
namespace Daldevel.RemoteDesktopManager
{
    public static class RDPConsts
    {
        public const string RDP_LOG_FILTER = "com.freerdp.*:Debug";
    }
}
