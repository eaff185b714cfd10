using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Short notices shown to the user through the registered IUserNotificationService; without
    /// one (no user interface runs) the notice goes to the log.
    /// </summary>
    public static class UserNotificationService
    {
        public static void ShowStatusToolTip(string title, string text, IImage image)
        {
            var service = ServiceLocator.TryGet<IUserNotificationService>();
            if (service != null)
            {
                service.ShowStatusToolTip(title, text, image);
            }
            else
            {
                LogManager.LogInfo(title + ": " + text);
            }
        }
    }
}
