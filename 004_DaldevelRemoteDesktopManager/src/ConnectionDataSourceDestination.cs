namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where an entry is saved.
    /// </summary>
    public enum ConnectionDataSourceDestination
    {
        Unknown,
        MainDataSource
    }
}
