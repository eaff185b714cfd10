using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a data source may keep and do offline. The values are flags so that the policy, the
    /// data source, its settings and the user can each remove a capability by intersection:
    /// OfflineCacheOnly keeps a cached copy, OfflineMode allows working from it, and the edit bit
    /// of OfflineEdit allows changing it.
    /// </summary>
    [Flags]
    public enum OfflineMode
    {
        /// <summary>
        /// No restriction chosen; as a flag set it keeps every capability of the other levels.
        /// </summary>
        NotSet = -1,

        NoOffline = 0,

        None = NoOffline,

        Off = NoOffline,

        Disabled = NoOffline,

        OfflineCacheOnly = 1,

        Cached = OfflineCacheOnly,

        OfflineMode = 2,

        Offline = OfflineCacheOnly | OfflineMode,

        OfflineEdit = Offline | 4,

        NoPrompt = 8,

        NoPromptWhenDataSourceOffline = 16,

        /// <summary>
        /// The data source manages no password offline; it keeps its session caching only.
        /// </summary>
        NoPasswordManaged = 32,

        All = OfflineEdit | NoPrompt | NoPromptWhenDataSourceOffline | NoPasswordManaged,
    }
}
