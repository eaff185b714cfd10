namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The field a multi-vault search criterion looks at.
    /// </summary>
    public enum SearchItemType
    {
        Name,

        GroupName,

        ConnectionType,

        Creation,

        Modified,
    }
}
