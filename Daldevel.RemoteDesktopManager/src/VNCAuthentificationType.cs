namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a VNC/ARD session signs in to its server.
    /// </summary>
    public enum VNCAuthentificationType
    {
        /// <summary>
        /// The VNC password.
        /// </summary>
        Default,

        /// <summary>
        /// Apple's user name and password sign-in.
        /// </summary>
        AppleVNCOverSSH,

        /// <summary>
        /// Apple's sign-in, viewing only.
        /// </summary>
        AppleVNCOverSSHObserveOnly,

        /// <summary>
        /// Apple's sign-in, asking the user at the server every time.
        /// </summary>
        AppleVNCOverSSHWithAlwaysPromptPermission,

        /// <summary>
        /// Windows user name and password (MS-Logon of UltraVNC).
        /// </summary>
        MsLogonAuth,

        UltraVNC,
    }
}
