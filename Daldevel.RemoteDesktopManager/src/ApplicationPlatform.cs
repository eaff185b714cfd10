/*
 * Platforms the application runs on; Linux is the only value.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum ApplicationPlatform
    {
        Linux
    }
}
