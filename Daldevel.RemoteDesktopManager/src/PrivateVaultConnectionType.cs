namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the user's private vault of a data source is opened.
    /// </summary>
    public enum PrivateVaultConnectionType
    {
        MasterKeyPassword,
    }
}
