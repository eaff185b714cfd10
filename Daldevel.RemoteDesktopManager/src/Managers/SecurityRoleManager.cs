using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The security roles of the current user: which entries they may open and which items
    /// given to roles they may see.
    /// </summary>
    public static class SecurityRoleManager
    {
        /// <summary>
        /// Whether the current data source applies its users' security.
        /// </summary>
        public static bool IsSupported => DataSourceManager.DataSource?.IsSecuritySupported == true;

        /// <summary>
        /// Whether the current user has the right on the entry: administrators on every entry,
        /// others on entries not locked to them (SecurityRoleOverride.Lock); the data sources
        /// keep no rights per role beyond that.
        /// </summary>
        public static bool HasAccess(Connection connection, SecurityRoleRight right)
        {
            return connection != null && (SecurityManager.IsAdministrator || connection.Security?.RoleOverride != SecurityRoleOverride.Lock);
        }

        /// <summary>
        /// Whether the current user may open (execute) the entry; administrators may open every
        /// entry.
        /// </summary>
        public static bool CanExecute(Connection connection)
        {
            return connection != null && SecurityManager.IsAdministrator;
        }

        /// <summary>
        /// Whether the user, known by ID or by name, is one of the roles; roles are compared
        /// without case.
        /// </summary>
        public static bool UserHasRole(string[] roles, string userInfoID, string userName)
        {
            if (roles == null || roles.Length == 0)
            {
                return false;
            }

            return roles.Any(role => (!string.IsNullOrEmpty(userInfoID) && string.Equals(role, userInfoID, StringComparison.OrdinalIgnoreCase))
                || (!string.IsNullOrEmpty(userName) && string.Equals(role, userName, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
