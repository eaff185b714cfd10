namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a session shows: Static and Undocked open it inside the program (a tab, or a window
    /// of its own taken out of the tabs), External and Console in a window of its own.
    /// </summary>
    public enum ConnectionDisplayMode
    {
        /// <summary>
        /// In a tab of the main window.
        /// </summary>
        Static,

        /// <summary>
        /// Inside the program, in a window of its own out of the tabs.
        /// </summary>
        Undocked,

        /// <summary>
        /// In the session program's own window.
        /// </summary>
        External,

        /// <summary>
        /// In a console window; it takes no monitor.
        /// </summary>
        Console,
    }
}
