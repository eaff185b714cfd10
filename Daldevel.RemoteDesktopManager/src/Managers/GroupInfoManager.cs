using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The security groups of the current data source.
    /// </summary>
    public static class GroupInfoManager
    {
        /// <summary>
        /// Every group, sorted by name; none where the data source has no groups.
        /// </summary>
        public static GroupInfoEntity[] GetAllGroupInfos()
        {
            var security = DataSourceService.DataSource?.Security;
            if (security == null || !security.IsSecurityGroupSupported)
            {
                return new GroupInfoEntity[0];
            }

            return (security.GetGroupInfos() ?? new GroupInfoEntity[0]).OrderBy(g => g.Name).ToArray();
        }

        /// <summary>
        /// The groups of a user; with includeAll, every group when the user is an administrator.
        /// </summary>
        public static GroupInfoEntity[] GetGroupInfos(Guid userInfoID, bool includeAll)
        {
            var security = DataSourceService.DataSource?.Security;
            if (security == null || !security.IsSecurityGroupSupported)
            {
                return new GroupInfoEntity[0];
            }

            if (includeAll && SecurityManager.IsAdministrator)
            {
                return GetAllGroupInfos();
            }

            return (security.GetGroupInfos(userInfoID) ?? new GroupInfoEntity[0]).OrderBy(g => g.Name).ToArray();
        }
    }
}
