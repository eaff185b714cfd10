namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A file sent with a message to the support of the online service.
    /// </summary>
    public class RDMOEmailAttachment
    {
        public byte[] Data { get; set; }

        public string FileName { get; set; }
    }
}
