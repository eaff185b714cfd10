using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;

namespace Client.Interfaces
{
    /// <summary>
    /// The main window as the client's own code sees it; its selection is that of the tree
    /// shown, so the core's actions can work on it (IConnectionSource).
    /// </summary>
    public interface ILinuxMainForm : IMainForm, IConnectionSource
    {
        /// <summary>
        /// Reads the entries again and shows them (one method for both IMainForm and
        /// IConnectionSource).
        /// </summary>
        new void RefreshView(bool checkOnline);

        void ToggleNavigation();
    }
}
