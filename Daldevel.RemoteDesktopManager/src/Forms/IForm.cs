namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A window or a view hosted in the main window.
    /// </summary>
    public interface IForm
    {
    }
}
