/*
 * Searches the folder path held in Group with the base class's text-matching rules.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's folder.
    /// </summary>
    public class SearchGroupDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.GroupName;

        protected override string GetText(Connection connection) => connection.Group;
    }
}
