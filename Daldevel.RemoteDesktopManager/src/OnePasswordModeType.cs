namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a 1Password credential reads its items: a local keychain (OnePasswordDatabase) or
    /// the online account (WebAPI).
    /// </summary>
    public enum OnePasswordModeType
    {
        Local,

        WebAPI,
    }
}
