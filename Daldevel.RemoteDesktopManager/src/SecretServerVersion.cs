namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The version of the secret server interface to talk to (Option.SecretServerVersion); Default
    /// is the only one the program has.
    /// </summary>
    public enum SecretServerVersion
    {
        Default
    }
}
