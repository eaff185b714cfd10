namespace Client.Enums
{
    /// <summary>
    /// What draws a session's frame buffer in its view.
    /// </summary>
    public enum RendererType
    {
        /// <summary>
        /// Cairo, reading the frame buffer as an RGB24 surface.
        /// </summary>
        Cairo,
    }
}
