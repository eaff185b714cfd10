namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The limits an administrator puts on the program for all data sources.
    /// </summary>
    public class Policy
    {
        /// <summary>
        /// What any data source may keep and do offline.
        /// </summary>
        public OfflineMode OfflineMode { get; set; } = OfflineMode.All;
    }
}
