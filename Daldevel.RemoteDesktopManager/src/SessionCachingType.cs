namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a data source caches its entries between two loads.
    /// </summary>
    public enum SessionCachingType
    {
        NotSet = -1,

        None = 0,

        /// <summary>
        /// The old "enabled" value; it reads as IntelligentCaching.
        /// </summary>
        EnabledDeprecated = 1,

        IntelligentCaching = 2,

        OfflineCache = 3,
    }
}
