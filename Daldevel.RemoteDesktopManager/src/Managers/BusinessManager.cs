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
        /// The state of the application (is the internet reachable...).
        /// </summary>
        public static DefaultApplicationService ApplicationService { get; } = new DefaultApplicationService();

        private static readonly IEncryptionService DefaultEncryptionService = new DefaultEncryptionService();

        private static readonly IProfileService DefaultProfileService = new DefaultProfileService();

        private static readonly IRepositoryService DefaultRepositoryService = new DefaultRepositoryService();

        /// <summary>
        /// The registered encryption service, else the default one (it has no platform part).
        /// </summary>
        public static IEncryptionService EncryptionService => ServiceLocator.TryGet<IEncryptionService>() ?? DefaultEncryptionService;

        /// <summary>
        /// Host and port helpers. They have no platform part, so the one default instance serves.
        /// </summary>
        public static IHelperService HelperService => DefaultHelperService;

        public static ILocalizationService LocalizationService => ServiceLocator.Get<ILocalizationService>();

        /// <summary>
        /// The options: which debug and profiler levels are written.
        /// </summary>
        public static Business.Option OptionService => OptionManager.Options;

        /// <summary>
        /// The registered profiler, else the default one.
        /// </summary>
        public static IProfileService ProfilerService => ServiceLocator.TryGet<IProfileService>() ?? DefaultProfileService;

        public static IRepositoryService RepositoryService => ServiceLocator.TryGet<IRepositoryService>() ?? DefaultRepositoryService;
    }
}
