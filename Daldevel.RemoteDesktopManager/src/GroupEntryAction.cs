namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What opening a folder entry does (Option.DefaultGroupEntryAction); Default is the only
    /// action the program has.
    /// </summary>
    public enum GroupEntryAction
    {
        Default
    }
}
