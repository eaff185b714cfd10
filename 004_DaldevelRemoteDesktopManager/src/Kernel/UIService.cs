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

        public static void ShowErrorMessage(string message)
        {
            Service.ShowErrorMessage(message);
        }

        public static void ShowMessage(string message)
        {
            Service.ShowMessage(message);
        }

        public static System.Windows.Forms.DialogResult ShowYesNoQuestionMessage(string message)
        {
            return Service.ShowYesNoQuestionMessage(message);
        }

        public static void ShowUpdateAvailable(System.Version version, string versionHistoryUrl)
        {
            Service.ShowUpdateAvailable(version, versionHistoryUrl);
        }
    }
}
