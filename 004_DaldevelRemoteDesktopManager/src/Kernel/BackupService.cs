using System.Threading;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The automatic backup of the current data source: a batch of changes (BeginBatch, then
    /// EndBatch) counts as one change, so no backup is taken in the middle of it.
    /// </summary>
    public static class BackupService
    {
        private static int batchCount;

        /// <summary>
        /// Whether a batch of changes is under way.
        /// </summary>
        public static bool IsInBatch => Volatile.Read(ref batchCount) > 0;

        public static void BeginBatch()
        {
            Interlocked.Increment(ref batchCount);
        }

        /// <summary>
        /// Ends one batch; an unmatched call leaves the count at zero.
        /// </summary>
        public static void EndBatch()
        {
            if (Interlocked.Decrement(ref batchCount) < 0)
            {
                Interlocked.Exchange(ref batchCount, 0);
            }
        }
    }
}
