using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's expiration status: Expired, Expiring, or none.
    /// </summary>
    public class SearchStatusDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Status;

        protected override string GetText(Connection connection) => ConnectionStatusManager.IsExpired(connection) ? "Expired" : ConnectionStatusManager.IsExpiring(connection) ? "Expiring" : null;
    }
}
