namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a notification comes from.
    /// </summary>
    public enum NotificationInfoType
    {
        /// <summary>
        /// Raised by a notification descriptor (expired entries, cards, warranties, ...).
        /// </summary>
        AddOn
    }
}
