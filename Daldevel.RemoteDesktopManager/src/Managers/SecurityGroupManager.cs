using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the current user may do with the entries of one security group: everything, unless
    /// the user's custom security denies it for that group.
    /// </summary>
    public static class SecurityGroupManager
    {
        public static bool CanAdd(Guid groupInfoID)
        {
            return !SecurityManager.IsDenied(groupInfoID, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyAdd);
        }

        public static bool CanDelete(Guid groupInfoID)
        {
            return !SecurityManager.IsDenied(groupInfoID, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyDelete);
        }

        public static bool CanEdit(Guid groupInfoID)
        {
            return !SecurityManager.IsDenied(groupInfoID, SecurityManager.IsAdministrator, SecurityManager.CustomSecurity.DenyEdit);
        }
    }
}
