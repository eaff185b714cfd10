namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which colours an SVG icon is drawn with.
    /// </summary>
    public enum ImagePaletteType
    {
        NONE,
        UseGivenPalette,
        Context,
        MenuTitleText,
        Custom
    }
}
