/*
 * Searches the domain text with the shared text-matching rules; null compares as empty.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's domain.
    /// </summary>
    public class SearchDomainDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Domain;

        protected override string GetText(Connection connection) => connection.Domain;
    }
}
