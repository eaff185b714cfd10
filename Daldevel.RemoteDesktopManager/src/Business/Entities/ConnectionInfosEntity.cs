namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The entries of a vault with the version the vault had when they were read.
    /// </summary>
    public class ConnectionInfosEntity
    {
        public ConnectionInfoEntity[] Connections { get; set; }

        public byte[] Version { get; set; }
    }
}
