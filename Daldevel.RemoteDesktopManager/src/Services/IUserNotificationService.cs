using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Short notices shown to the user beside the work (e.g. "copied to the clipboard"); the
    /// client registers the implementation that shows them.
    /// </summary>
    public interface IUserNotificationService : IService
    {
        /// <summary>
        /// Shows a notice that goes away by itself.
        /// </summary>
        void ShowStatusToolTip(string title, string text, IImage image);
    }
}
