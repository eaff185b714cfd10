namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a connection tree lists: the vault, the favorites or the private vault.
    /// </summary>
    public enum ConnectionViewMode
    {
        Normal,
        Favorites,
        Encryption
    }
}
