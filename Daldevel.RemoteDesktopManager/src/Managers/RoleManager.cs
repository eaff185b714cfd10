using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The roles of the current data source.
    /// </summary>
    public static class RoleManager
    {
        /// <summary>
        /// Whether the current data source has roles.
        /// </summary>
        public static bool IsSupported => DataSourceService.DataSource?.Security?.IsRoleSupported == true;

        public static string[] GetAllRoleNames()
        {
            return GetRoles().Select(r => r.UserSecurity.Name).ToArray();
        }

        /// <summary>
        /// The names of the roles of those IDs.
        /// </summary>
        public static string[] GetRoleNames(Guid[] roleIDs)
        {
            if (roleIDs == null || roleIDs.Length == 0)
            {
                return new string[0];
            }

            return GetRoles().Where(r => roleIDs.Contains(r.UserSecurity.ID)).Select(r => r.UserSecurity.Name).ToArray();
        }

        private static RoleEntity[] GetRoles()
        {
            return IsSupported ? DataSourceService.DataSource.Security.GetRoles() ?? new RoleEntity[0] : new RoleEntity[0];
        }
    }
}
