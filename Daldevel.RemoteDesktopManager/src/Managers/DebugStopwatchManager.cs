using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Times parts of the program for the profiler: Create starts a stopwatch that writes the
    /// part's name and duration to the log when it is disposed, when the options ask for that
    /// profiler level. Nested parts are indented.
    /// </summary>
    public static class DebugStopwatchManager
    {
        private static readonly ThreadLocal<int> depth = new ThreadLocal<int>(() => 0);

        /// <summary>
        /// Whether any profiler output is written.
        /// </summary>
        public static bool IsProfilingEnabled => OptionManager.Options.IsProfilerLevel(ProfilerLevel.Low);

        public static IDisposable Create(string name, bool log, ProfilerLevel level = ProfilerLevel.Low)
        {
            return new Stopwatch(name, log && OptionManager.Options.IsProfilerLevel(level));
        }

        /// <summary>
        /// Times the caller (or the part named) at the lowest profiler level; with
        /// writeBeginAfter, nothing is written when the part begins, only its line with the
        /// duration when it ends.
        /// </summary>
        public static IDisposable Create([CallerMemberName] string name = "", bool writeBeginAfter = false)
        {
            return new Stopwatch(name, IsProfilingEnabled, !writeBeginAfter);
        }

        /// <summary>
        /// The message indented to the depth of the parts being timed on this thread.
        /// </summary>
        public static string IndentMessage(string message)
        {
            return new string(' ', depth.Value * 2) + message;
        }

        private sealed class Stopwatch : IDisposable
        {
            private readonly bool log;

            private readonly string name;

            private readonly System.Diagnostics.Stopwatch watch;

            private bool disposed;

            public Stopwatch(string name, bool log, bool writeBegin = true)
            {
                this.name = name;
                this.log = log;
                if (log)
                {
                    if (writeBegin)
                    {
                        LogManager.LogDebug(IndentMessage("> " + name), DebugLevel.Debug, true);
                    }

                    depth.Value++;
                    this.watch = System.Diagnostics.Stopwatch.StartNew();
                }
            }

            public void Dispose()
            {
                if (this.disposed || !this.log)
                {
                    return;
                }

                this.disposed = true;
                this.watch.Stop();
                depth.Value = Math.Max(0, depth.Value - 1);
                LogManager.LogDebug(IndentMessage($"< {this.name} ({this.watch.ElapsedMilliseconds} ms)"), DebugLevel.Debug, true);
            }
        }
    }
}
