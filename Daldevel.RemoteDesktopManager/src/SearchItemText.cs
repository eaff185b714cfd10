namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a text criterion of a search matches.
    /// </summary>
    public enum SearchItemText
    {
        Contains,

        StartBy,

        EndWith,

        Exact,
    }
}
