/*
 * Sources of the application; Linux is the only value defined.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum ApplicationSource
    {
        Linux
    }
}
