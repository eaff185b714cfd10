using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The services the business classes use, in one place.
    /// </summary>
    public static class BusinessManager
    {
        private static readonly IHelperService DefaultHelperService = new DefaultHelperService();

        /// <summary>
        /// Host and port helpers. They have no platform part, so the one default instance serves.
        /// </summary>
        public static IHelperService HelperService => DefaultHelperService;

        public static ILocalizationService LocalizationService => ServiceLocator.Get<ILocalizationService>();
    }
}
