namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The graphics codecs an RDP session offers, from plain bitmaps (LOW) through RemoteFX
    /// (MEDIUM) to the graphics pipeline (HIGH).
    /// </summary>
    public enum FreeRDPCodecLevel
    {
        /// <summary>
        /// The level of the options.
        /// </summary>
        Inherited,

        LOW,

        MEDIUM,

        HIGH,
    }
}
