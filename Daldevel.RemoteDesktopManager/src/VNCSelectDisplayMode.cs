namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which display of a server with several a VNC/ARD session shows.
    /// </summary>
    public enum VNCSelectDisplayMode
    {
        /// <summary>
        /// The mode of the options (Option.DefaultVNCSelectDisplayMode).
        /// </summary>
        Default,

        /// <summary>
        /// The server's primary display.
        /// </summary>
        Primary,

        /// <summary>
        /// The display at the entry's index (VNCConnection.SelectDisplayIndex).
        /// </summary>
        Auto,

        /// <summary>
        /// The user picks one when the session opens.
        /// </summary>
        Prompt,

        /// <summary>
        /// The name the preferences give to Prompt.
        /// </summary>
        AskForSelection = Prompt,
    }
}
