/*
 * Searches the keywords as one string. The entry's meta information must not be null.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's keywords.
    /// </summary>
    public class SearchKeywordDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Keyword;

        protected override string GetText(Connection connection) => connection.MetaInformation.Keywords;
    }
}
