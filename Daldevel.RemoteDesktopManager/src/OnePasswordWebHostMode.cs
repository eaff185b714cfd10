namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the 1Password account is on one of the service's own domains (OnePasswordWebEndpoint)
    /// or on a server of its own (SelfHosted, at OnePasswordWebUrl).
    /// </summary>
    public enum OnePasswordWebHostMode
    {
        Hosted,

        SelfHosted,
    }
}
