namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account kept in a safe of a SolroTiark vault (its password is read apart).
    /// </summary>
    public class SolroTiarkAccount
    {
        public string Address { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public string SafeName { get; set; }

        public string UserName { get; set; }
    }
}
