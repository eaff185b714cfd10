namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What the main window's navigation, or one connection tree, shows: the vault, the personal
    /// vault (seen by the core as its Encryption mode), the opened sessions or the favorites.
    /// </summary>
    public enum ViewMode
    {
        Vault,
        PersonalVault,
        OpenedSession,
        Encryption,
        Favorites,

        /// <summary>
        /// The personal vault as Kernel.UIService.ViewMode reports it.
        /// </summary>
        Personal = Encryption
    }
}
