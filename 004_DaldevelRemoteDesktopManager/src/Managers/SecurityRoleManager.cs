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
