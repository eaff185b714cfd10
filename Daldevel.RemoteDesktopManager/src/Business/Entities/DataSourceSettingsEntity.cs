namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The settings common to all users of a vault, as XML.
    /// </summary>
    public class DataSourceSettingsEntity
    {
        public string Data { get; set; }
    }
}
