namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The store that keeps the offline copy of a data source (Option.OfflineEngineType); Default
    /// is the only one the program has.
    /// </summary>
    public enum OfflineEngineType
    {
        Default
    }
}
