using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the program runs on (see SystemService).
    /// </summary>
    public static class SystemManager
    {
        public static string AssemblyVersion => SystemService.AssemblyVersion;

        public static bool IsDevelopmentComputer => SystemService.IsDevelopmentComputer;
    }
}
