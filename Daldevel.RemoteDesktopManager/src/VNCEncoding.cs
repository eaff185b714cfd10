namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The encoding a VNC/ARD session prefers, which also sets the picture quality of ARD.
    /// </summary>
    public enum VNCEncoding
    {
        /// <summary>
        /// The order of the session library.
        /// </summary>
        Default,

        Tight,

        TightQualityAverage,

        TightQualitySlow,

        HextileLossless,

        ZRLE,

        Ultra,
    }
}
