using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The screens sessions are shown on.
    /// </summary>
    public static class ScreenHelperService
    {
        /// <summary>
        /// The screen sessions open on: the primary one, with its full bounds and its work area
        /// (less the panels).
        /// </summary>
        public static Screen GetMainDestinationScreen()
        {
            return Screen.PrimaryScreen;
        }
    }
}
