namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The group a data entry type is listed under when a new data entry is added.
    /// </summary>
    public enum DataEntryCategory
    {
        General,
        Personal,
        Wallet,
        Component
    }
}
