namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the password manager is told to trust this device after a second-factor sign-in
    /// (Option.LastPassTwoFactorTrustMode); Never is the only choice the program has.
    /// </summary>
    public enum LastPassTwoFactorAuthenticationTrustMode
    {
        Never
    }
}
