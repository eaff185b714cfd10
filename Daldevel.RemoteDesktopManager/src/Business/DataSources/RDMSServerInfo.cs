namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// What a server data source (RDMSConnectionDataSource) says of itself.
    /// </summary>
    public class RDMSServerInfo
    {
        /// <summary>
        /// Whether the server's password management (privileged accounts) is turned on.
        /// </summary>
        public bool PamEnabled { get; set; }
    }
}
