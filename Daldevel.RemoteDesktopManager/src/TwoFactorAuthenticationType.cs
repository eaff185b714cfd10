namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The second factor asked for before a data source opens.
    /// </summary>
    public enum TwoFactorAuthenticationType
    {
        None,

        GoogleAuth,

        Yubikey,

        Duo,
    }
}
