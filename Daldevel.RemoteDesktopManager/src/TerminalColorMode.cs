namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The colours of an entry's terminal: those of the program's options, or the entry's own.
    /// </summary>
    public enum TerminalColorMode
    {
        Default,

        Custom,
    }
}
