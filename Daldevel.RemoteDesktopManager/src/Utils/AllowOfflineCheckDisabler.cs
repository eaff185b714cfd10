using System;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Utils
{
    /// <summary>
    /// While one is alive, OfflineManager.AllowOffline does not ask the data source again
    /// whether its offline copy may be used (the copy itself is being loaded).
    /// </summary>
    public sealed class AllowOfflineCheckDisabler : IDisposable
    {
        private static int count;

        private bool disposed;

        public AllowOfflineCheckDisabler()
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
