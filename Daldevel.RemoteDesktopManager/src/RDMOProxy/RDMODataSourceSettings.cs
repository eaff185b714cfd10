using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A vault's settings (XML) with its entries, read in one call.
    /// </summary>
    public class RDMODataSourceSettings
    {
        public ConnectionInfosEntity Connections { get; set; }

        public string Settings { get; set; }
    }
}
