using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The state of the application that the business classes ask for.
    /// </summary>
    public class DefaultApplicationService
    {
        /// <summary>
        /// Whether the machine can reach the internet.
        /// </summary>
        public bool IsInternetConnected => NetworkHelper.IsInternetConnected;
    }
}
