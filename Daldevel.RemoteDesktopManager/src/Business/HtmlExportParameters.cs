using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an HTML export of entries holds and how it is shown.
    /// </summary>
    public class HtmlExportParameters
    {
        /// <summary>
        /// Whether protected values (passwords, ...) may be written as they are when no
        /// Password is given; otherwise they are written encrypted or masked.
        /// </summary>
        public bool AllowUnencryptedPassword { get; set; }

        /// <summary>
        /// The colours of the page.
        /// </summary>
        public HtmlExportAppearance Appearance { get; set; }

        /// <summary>
        /// Whether the entries' passwords are written to the export.
        /// </summary>
        public bool IncludeConnectionPassword { get; set; }

        /// <summary>
        /// What the export is made for (a file, the dashboard overview, clear text).
        /// </summary>
        public HtmlExportMode Mode { get; set; }

        /// <summary>
        /// The password that protected values are encrypted with; the page asks for it to show
        /// them.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// Whether an entry's state (checked out, being edited) is shown above it.
        /// </summary>
        public bool ShowState { get; set; }
    }
}
