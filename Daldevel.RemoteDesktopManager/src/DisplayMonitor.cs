namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The monitor a session that opens in a window of its own is shown on.
    /// </summary>
    public enum DisplayMonitor
    {
        /// <summary>
        /// Where the program's options put it.
        /// </summary>
        Default,

        Primary,

        Secondary,

        /// <summary>
        /// The monitor the program's main window is on.
        /// </summary>
        Current,
    }
}
