namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the navigation filter box stands (Option.FilterLocation); Default is the only place
    /// the program has.
    /// </summary>
    public enum FilterLocation
    {
        Default
    }
}
