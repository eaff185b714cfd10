namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How far a credential resolver may go: External is a real connection and may prompt and
    /// open outside vaults; UI is a settings window; Internal never opens anything outside;
    /// WithLogging is the usual mode that also records the use; None shows no selection list.
    /// </summary>
    public enum CredentialResolveMode
    {
        None,
        WithLogging,
        External,
        Internal,
        UI
    }
}
