namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// When a data source's backup is made.
    /// </summary>
    public enum BackupConnectionType
    {
        Manual,
    }
}
