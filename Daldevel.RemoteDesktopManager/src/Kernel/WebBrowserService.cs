using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Opens web pages in the user's browser.
    /// </summary>
    public static class WebBrowserService
    {
        public static void OpenBrowser(string url)
        {
            TrackingManager.OpenUrl(url);
        }
    }
}
