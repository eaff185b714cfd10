namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether the tree marks the icon of a shortcut entry with the shortcut overlay.
    /// </summary>
    public enum ShortcutOverlayMode
    {
        Show,

        Hide
    }
}
