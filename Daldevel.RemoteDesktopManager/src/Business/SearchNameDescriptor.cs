/*
 * Searches the entry's name with the base class's case-insensitive exact, prefix, suffix or
 * contains rule.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's name.
    /// </summary>
    public class SearchNameDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Name;

        protected override string GetText(Connection connection) => connection.Name;
    }
}
