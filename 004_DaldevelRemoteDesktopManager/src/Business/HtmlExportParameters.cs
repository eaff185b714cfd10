namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an HTML export of entries holds and how it is shown.
    /// </summary>
    public class HtmlExportParameters
    {
        /// <summary>
        /// Whether the entries' passwords are written to the export.
        /// </summary>
        public bool IncludeConnectionPassword { get; set; }
    }
}
