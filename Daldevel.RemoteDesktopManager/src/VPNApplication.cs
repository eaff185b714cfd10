namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an entry's VPN is opened: by an add-on, the system's VPN client (Apple), a custom
    /// command, a VPN link, a proxy tunnel, or by reusing an existing session, SSH session, proxy
    /// tunnel session or gateway.
    /// </summary>
    public enum VPNApplication
    {
        AddOn,
        AppleVPN,
        CustomVPN,
        VPNLink,
        ProxyTunnel,
        ExistingSession,
        ExistingSSHSession,
        ExistingProxyTunnelSession,
        ExistingGateway
    }
}
