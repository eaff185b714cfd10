namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The domain of a hosted 1Password account: my.1password.com, .ca or .eu.
    /// </summary>
    public enum OnePasswordWebEndpoint
    {
        Com,

        Ca,

        Eu,
    }
}
