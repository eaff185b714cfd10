/*
 * Matches entries whose creation time falls within the search period, both ends included. An entry
 * without a creation time never matches.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Entries created within the period.
    /// </summary>
    public class SearchCreationDateDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Creation;

        public override bool IsIncluded(Connection connection, SearchItemData data) => InPeriod(connection.CreationDateTime, data);
    }
}
