using Daldevel.RemoteDesktopManager.Forms;

namespace Client.Interfaces
{
    /// <summary>
    /// The main window as the client's own code sees it.
    /// </summary>
    public interface ILinuxMainForm : IMainForm
    {
        void ToggleNavigation();
    }
}
