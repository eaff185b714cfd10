/*
 * Declares profiling helpers: enable flags, a viewer, level checks, debug logging, and named start
 * and stop calls for profiles and for profile lines.
 */
using Core;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IProfileService : IService
    {
        bool IsEnabled { get; }

        bool IsRemoteEnabled { get; }

        IProfilingViewer Viewer { get; }

        bool IsProfilerLevel(ProfilerLevel level);

        void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Local);

        void ShowProfileTime(string name);

        void ShowProfiles();

        void ShowViewer();

        void StartProfile(string name);

        void StartProfileLine(string name);

        /// <summary>
        /// StopProfile and StopProfileLine take the same name string as their Start counterparts,
        /// and StopProfile also requires debugOnly.
        /// </summary>
        void StopProfile(string name, bool debugOnly);

        void StopProfileLine(string name);
    }
}
