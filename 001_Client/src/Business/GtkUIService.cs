using System;
using System.Windows.Forms;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Business
{
    /// <summary>
    /// The core's dialogs as GTK dialogs over the current window.
    /// </summary>
    public class GtkUIService : IUIService
    {
        public void ShowAccessDenied(SecurityResult result)
        {
            this.ShowErrorMessage(string.IsNullOrEmpty(result?.Message) ? MsgResources.AccessDenied : result.Message);
        }

        public void ShowErrorMessage(string message)
        {
            Show(MessageType.Error, ButtonsType.Ok, message);
        }

        public void ShowMessage(string message)
        {
            Show(MessageType.Info, ButtonsType.Ok, message);
        }

        public void ShowUpdateAvailable(Version version, string versionHistoryUrl)
        {
            var window = new UpdateAvailableWindow(version, versionHistoryUrl);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public DialogResult ShowYesNoQuestionMessage(string message)
        {
            return Show(MessageType.Question, ButtonsType.YesNo, message) == ResponseType.Yes ? DialogResult.Yes : DialogResult.No;
        }

        private static ResponseType Show(MessageType type, ButtonsType buttons, string message)
        {
            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent, type, buttons, false, "{0}", message))
            {
                dialog.Title = ApplicationManager.ApplicationName;
                var response = (ResponseType)dialog.Run();
                dialog.Destroy();
                return response;
            }
        }
    }
}
