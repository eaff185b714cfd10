namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the private key of an entry comes from: a file, the key data kept in the entry, or
    /// another entry (shared, private or personal vault).
    /// </summary>
    public enum PrivateKeyType
    {
        File,
        PrivateKey,
        Connection,
        PrivateConnection,
        PrivateKeyConnection,
        SharePrivateKey,
        PersonalPrivateKey,
        MyPersonalPrivateKey,
        UseMyPrivateKey,
        FromSharedVault,
        FromPrivateVault,
        FromPersonalVault,
        UserPick
    }
}
