namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A licence kept with the account on the online service.
    /// </summary>
    public class RDMOUserLicense
    {
        public string Name { get; set; }

        public string ProductName { get; set; }

        public string Serial { get; set; }
    }
}
