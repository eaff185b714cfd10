namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an embedded RDP session fits its tab.
    /// </summary>
    public enum RDPScreenSizingMode
    {
        /// <summary>
        /// The mode of the options.
        /// </summary>
        Inherited,

        /// <summary>
        /// The picture is stretched over the whole tab.
        /// </summary>
        Fill,

        /// <summary>
        /// The session scales its desktop to the size it was opened with.
        /// </summary>
        Scale,

        /// <summary>
        /// The session reconnects with the tab's new size when the tab is resized.
        /// </summary>
        SmartSizing,
    }
}
