namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The second factor a password manager's sign-in asks for (LastPass through
    /// PasswordManagerAccess).
    /// </summary>
    public enum PasswordManagerAccessTwoFactorMode
    {
        GoogleAuth,

        MicrosoftAuth,

        YubikeyAuth,

        Duo,

        LastPassAuthenticator,

        LastPassEmail,
    }
}
