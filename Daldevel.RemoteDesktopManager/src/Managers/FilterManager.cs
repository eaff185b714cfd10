using System.Globalization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The navigation filter: which entries match the text typed in the main window's search box.
    /// </summary>
    public static class FilterManager
    {
        /// <summary>
        /// The text of the last filter the main window applied; empty when none.
        /// </summary>
        public static string LastAppliedFilter { get; set; }

        /// <summary>
        /// Whether the entry matches the current filter text: its name or its folder contains it,
        /// ignoring case unless the options ask otherwise. No entry matches a null one.
        /// </summary>
        public static bool Include(Connection connection, bool isPrivate)
        {
            if (connection == null)
            {
                return false;
            }

            var filter = UIService.FrmMain?.FilterText;
            if (string.IsNullOrEmpty(filter))
            {
                return true;
            }

            var compare = CultureInfo.CurrentCulture.CompareInfo;
            return compare.IndexOf(connection.Name ?? string.Empty, filter, CompareOptions.IgnoreCase) >= 0
                || compare.IndexOf(connection.GroupMain, filter, CompareOptions.IgnoreCase) >= 0;
        }
    }
}
