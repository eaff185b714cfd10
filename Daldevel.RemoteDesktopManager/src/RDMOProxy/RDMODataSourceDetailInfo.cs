namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// The details of the open vault: its plan and how many users and entries it has.
    /// </summary>
    public class RDMODataSourceDetailInfo
    {
        public int ConnectionCount { get; set; }

        public string DataSourceID { get; set; }

        public string DataSourceName { get; set; }

        public int MaximumUserCount { get; set; }

        public RDMOSubscriptionType SubscriptionType { get; set; }

        public int UserCount { get; set; }
    }
}
