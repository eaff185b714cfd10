namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// How the browser extension matches a web login's address with a page's.
    /// </summary>
    public enum MatchDetectionType
    {
        BaseDomain,
        Host,
        Regex
    }
}
