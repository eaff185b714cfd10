namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A client of the online service, signed in with an account.
    /// </summary>
    public interface IRDMOClient
    {
        string BearerToken { get; }
    }
}
