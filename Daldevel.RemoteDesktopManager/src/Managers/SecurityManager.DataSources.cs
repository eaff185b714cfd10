using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SecurityManager
    {
        private static bool isAdministrator = true;

        private static string loggedUserName;

        /// <summary>
        /// Reads the current user's account of the data source: its ID and custom security
        /// (none on a data source without users).
        /// </summary>
        public static void LoadSecurity(IConnectionDataSource dataSource)
        {
            UserInfoID = null;
            CustomSecurity = new CustomSecurity();
            loggedUserName = null;
            isAdministrator = true;
            var security = (dataSource as BaseConnectionDataSource)?.Security;
            if (security == null || !security.IsSupported)
            {
                return;
            }

            loggedUserName = security.CurrentLoggedUserName;
            security.ResetUserCache();
            var user = security.GetUser();
            if (user == null)
            {
                isAdministrator = IsServerAdministrator(security) || security.GetUserCount() <= 0;
                return;
            }

            UserInfoID = user.UserSecurity.ID;
            isAdministrator = user.UserSecurity.IsAdministrator;
            CustomSecurity = user.UserSecurity.GetCustomSecurityObject() ?? new CustomSecurity();
            ConnectionOverrideManager.ConnectionUserOverridesSaverString = user.UserAccount.ConnectionOverrides;
        }

        /// <summary>
        /// The account of the current user on the current data source; null when it has none.
        /// </summary>
        public static UserEntity GetCurrentLoggedInUser()
        {
            return DataSourceService.DataSource?.Security?.GetUser();
        }

        /// <summary>
        /// Whether the login administers the server or the database; false when the server won't
        /// say.
        /// </summary>
        private static bool IsServerAdministrator(SecuritySubDataSource security)
        {
            try
            {
                return security.IsSystemAdministrator || security.IsDatabaseAdministrator;
            }
            catch (System.Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }
    }
}
