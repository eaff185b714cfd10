namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The colours of an HTML export: Auto leaves the page in its default (light) colours, the
    /// others ask for light, dark or black pages.
    /// </summary>
    public enum HtmlExportAppearance
    {
        Auto,
        Light,
        Dark,
        Black
    }
}
