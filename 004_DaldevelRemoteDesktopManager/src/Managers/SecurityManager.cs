using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the current user may do with the entries of the current data source.
    /// </summary>
    public static class SecurityManager
    {
        public static SecurityResult CanEdit(Connection connection)
        {
            return new SecurityResult(!DataSourceService.DataSource.IsReadOnly);
        }

        /// <summary>
        /// Whether editing is offered at all for the entry.
        /// </summary>
        public static bool EnableEdit(Connection connection)
        {
            return connection != null && DataSourceService.DataSource != null;
        }
    }
}
