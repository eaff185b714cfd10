namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A per-user setting that a data source keeps on its server, stored by number.
    /// </summary>
    public enum UserRoamingSettingType
    {
    }
}
