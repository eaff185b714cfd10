using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The user interface as the core reaches it: the main window, the navigation mode, and the
    /// dialogs of the registered IUIService.
    /// </summary>
    public static class UIService
    {
        public static IMainForm FrmMain { get; set; }

        /// <summary>
        /// Set once the main window has been built.
        /// </summary>
        public static bool MainFormReady { get; set; }

        public static ViewMode ViewMode { get; set; }

        private static IUIService Service => ServiceLocator.Get<IUIService>();

        public static void ShowAccessDenied(SecurityResult result)
        {
            Service.ShowAccessDenied(result);
        }
    }
}
