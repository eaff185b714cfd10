using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A view that shows an opened entry inside the main window.
    /// </summary>
    public interface IBaseEmbeddedView
    {
        Connection Connection { get; }
    }
}
