namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether a data source keeps a clear-text copy of the entries' passwords.
    /// </summary>
    public enum ClearTextPasswordMode
    {
        None,
    }
}
