namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// The cache ID and version of a vault's entries: when they differ from the ones kept
    /// locally, the local cache is out of date.
    /// </summary>
    public class CacheValues
    {
        public string CacheID { get; set; }

        public byte[] Version { get; set; }
    }
}
