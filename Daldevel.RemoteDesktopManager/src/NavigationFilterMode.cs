namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the navigation filter matches entries (Option.FilterMode); Default is the only mode the
    /// program has.
    /// </summary>
    public enum NavigationFilterMode
    {
        Default
    }
}
