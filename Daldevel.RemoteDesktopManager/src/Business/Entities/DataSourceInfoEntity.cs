namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What the online service tells about the open vault.
    /// </summary>
    public class DataSourceInfoEntity
    {
        public int ConnectionCount { get; set; }

        public string Description { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public string Owner { get; set; }

        public RDMOSubscriptionType SubscriptionType { get; set; }
    }
}
