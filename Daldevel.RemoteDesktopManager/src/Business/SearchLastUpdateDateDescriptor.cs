namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Entries last saved within the period.
    /// </summary>
    public class SearchLastUpdateDateDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Modified;

        public override bool IsIncluded(Connection connection, SearchItemData data) => InPeriod(connection.UpdateDateTime, data);
    }
}
