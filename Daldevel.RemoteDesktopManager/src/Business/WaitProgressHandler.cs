using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Marks a wait: when it lasts longer than the delay (milliseconds), its message is written
    /// to the debug log with how long it took once disposed.
    /// </summary>
    public sealed class WaitProgressHandler : IDisposable
    {
        private readonly int delay;
        private readonly string message;
        private readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

        public WaitProgressHandler(string message, int delay)
        {
            this.message = message;
            this.delay = Math.Max(0, delay);
        }

        public void Dispose()
        {
            this.watch.Stop();
            if (this.watch.ElapsedMilliseconds > this.delay)
            {
                Managers.LogManager.LogDebug($"{this.message} ({this.watch.ElapsedMilliseconds} ms)", DebugLevel.Debug);
            }
        }
    }
}
