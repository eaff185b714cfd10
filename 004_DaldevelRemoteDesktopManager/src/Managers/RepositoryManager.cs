namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The vault (repository) of the current data source that is shown.
    /// </summary>
    public static class RepositoryManager
    {
        /// <summary>
        /// Whether the current vault is locked; data sources without vaults never are.
        /// </summary>
        public static bool IsLocked { get; set; }
    }
}
