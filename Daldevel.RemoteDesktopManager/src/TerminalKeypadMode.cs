namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The mode the numeric keypad of a terminal starts in: its keys send digits (Normal) or the
    /// application sequences that full-screen programs read (Application).
    /// </summary>
    public enum TerminalKeypadMode
    {
        Normal,

        Application
    }
}
