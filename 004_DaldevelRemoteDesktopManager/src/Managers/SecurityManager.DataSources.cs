using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SecurityManager
    {
        /// <summary>
        /// Reads the current user's account of the data source: its ID and custom security
        /// (none on a data source without users).
        /// </summary>
        public static void LoadSecurity(IConnectionDataSource dataSource)
        {
            UserInfoID = null;
            CustomSecurity = new CustomSecurity();
            var security = (dataSource as BaseConnectionDataSource)?.Security;
            if (security == null || !security.IsSupported)
            {
                return;
            }

            security.ResetUserCache();
            var user = security.GetUser();
            if (user == null)
            {
                return;
            }

            UserInfoID = user.UserSecurity.ID;
            CustomSecurity = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            ConnectionOverrideManager.ConnectionUserOverridesSaverString = user.UserAccount.ConnectionOverrides;
        }
    }
}
