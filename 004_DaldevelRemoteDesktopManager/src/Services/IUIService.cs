using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The dialogs that the core shows; the client implements them.
    /// </summary>
    public interface IUIService : IService
    {
        void ShowAccessDenied(SecurityResult result);

        void ShowErrorMessage(string message);

        void ShowMessage(string message);

        System.Windows.Forms.DialogResult ShowYesNoQuestionMessage(string message);

        void ShowUpdateAvailable(System.Version version, string versionHistoryUrl);
    }
}
