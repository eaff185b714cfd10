using System;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Utils
{
    /// <summary>
    /// While one is alive, an error does not send the data source offline (the error is being
    /// logged, or the program is already working on it).
    /// </summary>
    public sealed class GoOfflineDisabler : IDisposable
    {
        private static int count;

        private bool disposed;

        public GoOfflineDisabler()
        {
            Interlocked.Increment(ref count);
        }

        public static bool IsDisabled => Volatile.Read(ref count) > 0;

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                Interlocked.Decrement(ref count);
            }
        }
    }
}
