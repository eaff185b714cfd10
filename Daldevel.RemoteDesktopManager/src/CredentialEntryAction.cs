namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What opening a credential entry does; Default takes the action set in the options.
    /// </summary>
    public enum CredentialEntryAction
    {
        Default,
        TryDirectConnection,
        ConfirmBeforeDirectConnection,
        PopupSessionCredentialInformation,
        ImpersonateDangerous,
        ImpersonateSecure
    }
}
