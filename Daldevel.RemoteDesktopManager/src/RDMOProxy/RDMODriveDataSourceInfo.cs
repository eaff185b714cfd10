namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A file of the account's online drive.
    /// </summary>
    public class RDMODriveDataSourceInfo
    {
        public string FileName { get; set; }

        public System.DateTime ModifiedDate { get; set; }

        public long Size { get; set; }
    }
}
