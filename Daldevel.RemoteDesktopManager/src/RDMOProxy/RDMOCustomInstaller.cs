namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// An installer of the program prepared on the online service with the account's settings.
    /// </summary>
    public class RDMOCustomInstaller
    {
        public string Description { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public string TemplateID { get; set; }
    }
}
