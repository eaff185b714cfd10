using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The services of the user interface that the online sign-in uses.
    /// </summary>
    public static class ServicesManager
    {
        /// <summary>
        /// The registered sign-in pages; without a user interface, none: an interactive sign-in
        /// then gets no browser and gives no account.
        /// </summary>
        public static ILucidService LucidService => ServiceLocator.TryGet<ILucidService>() ?? NoLucidService.Instance;

        private sealed class NoLucidService : ILucidService
        {
            public static readonly NoLucidService Instance = new NoLucidService();

            public IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow()
            {
                return null;
            }
        }
    }
}
