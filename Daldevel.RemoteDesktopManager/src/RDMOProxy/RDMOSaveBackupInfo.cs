namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// What a backup sent to the online service is: of which data source, with a note.
    /// </summary>
    public class RDMOSaveBackupInfo
    {
        public string DataSourceName { get; set; }

        public string Note { get; set; }
    }
}
