namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which override of an entry is meant: the credentials the current user uses instead of the
    /// entry's own (Credential), its private key, the settings used when it is opened from an
    /// existing session, the credentials kept for the current session only, the current
    /// account's settings, or the values shown read-only.
    /// </summary>
    public enum OverrideMode
    {
        Credential,
        PrivateKey,
        ExistingSession,
        InMemorySessionOnlyCredentials,
        currentAccount,
        ReadOnly
    }
}
