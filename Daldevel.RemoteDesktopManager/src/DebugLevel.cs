namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Area or level of a debug log line; the options choose which ones are written.
    /// </summary>
    public enum DebugLevel
    {
        Debug,
        Data,
        Datasource,
        Error,
        High,
        Information,
        Tree,
        Verbose,
        Warning
    }
}
