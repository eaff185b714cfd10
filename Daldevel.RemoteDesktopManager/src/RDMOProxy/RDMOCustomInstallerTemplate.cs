namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A kind of installer that the online service can prepare.
    /// </summary>
    public class RDMOCustomInstallerTemplate
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
