namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A right that the data source's permissions give to roles.
    /// </summary>
    public enum SecurityRoleRight
    {
        ViewAttachment,

        DeleteAttachment,
    }
}
