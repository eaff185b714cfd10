namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an HTML export of entries is for and how it lays them out: a page in the classic or
    /// vertical layout, the overview of the selected entry in the dashboard, or an export for
    /// one-off (ad hoc) reading in which protected values stay masked.
    /// </summary>
    public enum HtmlExportMode
    {
        Classic,
        Vertical,
        ConnectionOverview,
        ClearText
    }
}
