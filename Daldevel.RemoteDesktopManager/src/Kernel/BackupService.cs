using System;
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The automatic backup of the current data source: a batch of changes (BeginBatch, then
    /// EndBatch) counts as one change, so no backup is taken in the middle of it. The online
    /// backup is a subscription of the user's account on the online service.
    /// </summary>
    public static class BackupService
    {
        private static int batchCount;

        /// <summary>
        /// The end of the online backup subscription of the user's account (signed in silently
        /// when it is not yet); null when it has none or the account can't be signed in.
        /// </summary>
        public static DateTime? ExpirationDate => RDMOManager.IsLogged || RDMOManager.Login(false, true) ? (RDMOManager.WebProxy as RDMOWebApiClient)?.GetAccountInfo()?.BackupExpirationDate : null;

        public static bool IsExpired => ExpirationDate < DateTime.Now;

        /// <summary>
        /// Whether the user has an account on the online service (Options.DaldevelAccountUsername).
        /// </summary>
        public static bool IsSupported => !string.IsNullOrEmpty(OptionManager.Options.DaldevelAccountUsername);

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
