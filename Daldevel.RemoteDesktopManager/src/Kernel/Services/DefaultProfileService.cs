using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The timing profiler: named stopwatches whose times are written to the log at the
    /// profiler levels the options ask for. Without a viewer, the profiles are shown in the log.
    /// </summary>
    public class DefaultProfileService : IProfileService
    {
        private readonly Dictionary<string, Stopwatch> profiles = new Dictionary<string, Stopwatch>();

        public bool IsEnabled => OptionManager.Options.IsProfilerLevel(ProfilerLevel.Low);

        /// <summary>
        /// No remote profiler is known to this program.
        /// </summary>
        public bool IsRemoteEnabled => false;

        public IProfilingViewer Viewer { get; set; }

        public bool IsProfilerLevel(ProfilerLevel level)
        {
            return OptionManager.Options.IsProfilerLevel(level);
        }

        public void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Local)
        {
            if (this.IsProfilerLevel(level))
            {
                LogManager.LogDebug(text, DebugLevel.Debug, true);
            }
        }

        public void ShowProfiles()
        {
            foreach (var line in this.GetLines())
            {
                this.LogDebug(line, ProfilerLevel.Low);
            }
        }

        public void ShowProfileTime(string name)
        {
            lock (this.profiles)
            {
                if (this.profiles.TryGetValue(name, out var watch))
                {
                    this.LogDebug($"{name}: {watch.ElapsedMilliseconds} ms", ProfilerLevel.Low);
                }
            }
        }

        public void ShowViewer()
        {
            if (this.Viewer == null)
            {
                this.ShowProfiles();
                return;
            }

            this.Viewer.Show(this.GetLines());
        }

        public void StartProfile(string name)
        {
            lock (this.profiles)
            {
                this.profiles[name] = Stopwatch.StartNew();
            }
        }

        public void StartProfileLine(string name)
        {
            this.StartProfile("| " + name);
        }

        /// <summary>
        /// Writes the time since StartProfile of the same name; with debugOnly, only at the debug
        /// levels of the profiler (Local and above).
        /// </summary>
        public void StopProfile(string name, bool debugOnly)
        {
            Stopwatch watch;
            lock (this.profiles)
            {
                if (!this.profiles.TryGetValue(name, out watch))
                {
                    return;
                }

                this.profiles.Remove(name);
            }

            watch.Stop();
            this.LogDebug($"{name}: {watch.ElapsedMilliseconds} ms", debugOnly ? ProfilerLevel.Local : ProfilerLevel.Low);
        }

        public void StopProfileLine(string name)
        {
            this.StopProfile("| " + name, false);
        }

        private List<string> GetLines()
        {
            lock (this.profiles)
            {
                return this.profiles.Select(p => $"{p.Key}: {p.Value.ElapsedMilliseconds} ms (running)").ToList();
            }
        }
    }
}
