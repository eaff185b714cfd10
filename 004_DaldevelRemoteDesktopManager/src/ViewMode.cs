namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the main window's navigation shows.
    /// </summary>
    public enum ViewMode
    {
        Vault,
        PersonalVault,
        OpenedSession,
        Encryption
    }
}
