namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Kind of a synchronizer entry (ConnectionType.Sync). No code names a value yet.
    /// </summary>
    public enum SyncConnectionType
    {
    }
}
