namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which credentials of an entry a resolved credential fills: the entry's own host
    /// credentials, its VPN, its RD gateway, its tools, a data entry, a send-key action, a PuTTY
    /// proxy, ... None resolves without writing anywhere and never prompts for a credential.
    /// </summary>
    public enum CredentialRepositoryDestination
    {
        None,
        ConnectionInformation,
        VPN,
        Dialing,
        GatewayServer,
        Gateway,
        Tools,
        FileTransferProtocol,
        DataEntry,
        Proxy,
        PuttyProxy,
        SendKey
    }
}
