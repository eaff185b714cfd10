/*
 * Searches the description text. The base class compares a null description as an empty string.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's description.
    /// </summary>
    public class SearchDescriptionDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Description;

        protected override string GetText(Connection connection) => connection.Description;
    }
}
