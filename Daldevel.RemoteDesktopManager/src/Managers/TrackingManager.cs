/*
 * Opens a URL by starting xdg-open directly, without a shell. If that process cannot be started,
 * the Win32Exception is logged silently and does not reach the caller.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Opens the program's web pages in the user's browser.
    /// </summary>
    public static class TrackingManager
    {
        public const string CampaignRegistration = "registration";

        public static void OpenUrl(string url, string campaign = null)
        {
            try
            {
                Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
            }
            catch (Win32Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }
    }
}
