/*
 * Names two UI themes, Light at zero and Dark at one.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum LinuxUITheme
    {
        Light,
        Dark
    }
}
