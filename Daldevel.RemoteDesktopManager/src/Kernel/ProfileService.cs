namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The profiler as the code reaches it: forwards to the registered IProfileService (the
    /// default one while none is registered).
    /// </summary>
    public static class ProfileService
    {
        public static bool IsProfilerLevel(ProfilerLevel level)
        {
            return Managers.BusinessManager.ProfilerService.IsProfilerLevel(level);
        }

        public static void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Local)
        {
            Managers.BusinessManager.ProfilerService.LogDebug(text, level);
        }
    }
}
