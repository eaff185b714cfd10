namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The size of the remote desktop that an RDP session asks for.
    /// </summary>
    public enum ScreenSize
    {
        /// <summary>
        /// The size of the options (Option.RDPDisplaySize); the size of the tab when that is
        /// Default too.
        /// </summary>
        Default,

        /// <summary>
        /// The entry's stored size (Connection.RdpScreenWidth and RdpScreenHeight).
        /// </summary>
        Inherited,

        /// <summary>
        /// The size of the tab that shows the session.
        /// </summary>
        ClientSize,

        /// <summary>
        /// The size of the local screen.
        /// </summary>
        Current,

        /// <summary>
        /// The entry's custom width and height (RDPConnection.CustomWidth and CustomHeight).
        /// </summary>
        Custom,
    }
}
