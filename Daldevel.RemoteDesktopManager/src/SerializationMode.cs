namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The XML form an entry is written in.
    /// </summary>
    public enum SerializationMode
    {
        Legacy,
    }
}
