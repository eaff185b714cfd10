namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an SSH session with X11 forwarding proves to the local X server that it may draw on
    /// it. None is no choice yet; the settings offer the two protocols.
    /// </summary>
    public enum X11AuthenticationProtocol
    {
        None,

        /// <summary>
        /// MIT-MAGIC-COOKIE-1.
        /// </summary>
        MitMagicCookie1,

        /// <summary>
        /// XDM-AUTHORIZATION-1.
        /// </summary>
        XdmAuthorization1,
    }
}
