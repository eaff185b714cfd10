/*
 * Application types; RemoteDesktopManager is the only value defined.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum ApplicationType
    {
        RemoteDesktopManager
    }
}
