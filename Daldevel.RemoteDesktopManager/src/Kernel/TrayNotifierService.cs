using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Short notices that pop up for a moment (the notification area's tool tips), through the
    /// registered IUIService; only logged without a user interface.
    /// </summary>
    public static class TrayNotifierService
    {
        public static void ShowStatusToolTip(string title, string text, Daldevel.Drawing.Image image)
        {
            var service = ServiceLocator.TryGet<IUIService>();
            if (service == null)
            {
                LogManager.LogInfo(title + ": " + text);
                return;
            }

            service.ShowStatusToolTip(title, text, image);
        }
    }
}
