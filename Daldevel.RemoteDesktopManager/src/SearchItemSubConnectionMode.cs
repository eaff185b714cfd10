namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether an advanced search looks at the entries' sub-entries too.
    /// </summary>
    public enum SearchItemSubConnectionMode
    {
        All,

        ParentOnly,
    }
}
