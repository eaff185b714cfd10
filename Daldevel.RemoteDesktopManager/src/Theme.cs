/*
 * Names two themes, Light at zero and Dark at one.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum Theme
    {
        Light,
        Dark
    }
}
