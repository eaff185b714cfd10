namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a terminal session does with its log file when the file is already there.
    /// </summary>
    public enum TerminalLogOverwriteMode
    {
        Append,

        Overwrite
    }
}
