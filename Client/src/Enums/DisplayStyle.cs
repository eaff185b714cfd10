namespace Client.Enums
{
    /// <summary>
    /// How a session's picture fills its view.
    /// </summary>
    public enum DisplayStyle
    {
        /// <summary>
        /// At the remote desktop's own size; the tab scrolls when it is smaller.
        /// </summary>
        Fullscreen = 0,

        /// <summary>
        /// Stretched over the whole view.
        /// </summary>
        Scaled = 1,
    }
}
