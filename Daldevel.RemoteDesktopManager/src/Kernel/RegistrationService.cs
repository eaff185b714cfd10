using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The program's edition, as RegistrationManager tells it.
    /// </summary>
    public static class RegistrationService
    {
        public static bool IsEnterpriseEdition => RegistrationManager.IsEnterpriseEdition;

        /// <summary>
        /// The name of the enterprise edition, as messages show it.
        /// </summary>
        public static string EnterpriseLabel => UIResources.lblEnterprise;
    }
}
