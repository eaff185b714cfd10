/*
 * Searches the host text. The base class does the case-insensitive matching and treats null as
 * empty.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's host.
    /// </summary>
    public class SearchHostDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Host;

        protected override string GetText(Connection connection) => connection.Host;
    }
}
