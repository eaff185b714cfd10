namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A vault that the account may open (the list of vaults to pick from).
    /// </summary>
    public class RDMODataSourceInfo
    {
        public string DataSourceDescription { get; set; }

        public string DataSourceID { get; set; }

        public string DataSourceName { get; set; }

        public RDMOSubscriptionType DataSourceSubscriptionType { get; set; }
    }
}
