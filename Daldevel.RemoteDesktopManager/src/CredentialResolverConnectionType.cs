namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a credential entry takes its user name and password from: None keeps them in the
    /// entry itself; the other values name the source a resolver asks at connect time.
    /// </summary>
    public enum CredentialResolverConnectionType
    {
        None,
        WindowsVault,
        ConnectionString,
        PrivateKey,
        OTPSecretKey,
        PasswordList,
        ApiKey,
        AppleKeychain,
        AuthAnvilPasswordServer,
        AzureKeyVault,
        SolroTiarkAim,
        SolroTiark,
        Dashlane,
        DaldevelHub,
        SOLROTIA,
        Firefox,
        GoogleChrome,
        KeePass,
        Keeper,
        LastPass,
        PassPortal,
        PasswordSafe,
        Passwordstate,
        PasswordVaultManager,
        PleasantPasswordServer,
        PMPro,
        OnePassword,
        SecretServer,
        TeamPass,
        TrueKey,
        ZohoVault,
        Bitwarden
    }
}
