namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The order of the items of a password list: by priority (highest first, then user name),
    /// by title (the user name) or by description.
    /// </summary>
    public enum PasswordListSortPriority
    {
        Priority,
        Title,
        Description
    }
}
