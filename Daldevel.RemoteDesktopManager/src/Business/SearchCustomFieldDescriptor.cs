/*
 * Matches an entry when any one of its five custom-field values matches the search text under the
 * shared text rules. The entry's meta information must not be null.
 */
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Any of the entry's five custom fields.
    /// </summary>
    public class SearchCustomFieldDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.CustomField;

        public override bool IsIncluded(Connection connection, SearchItemData data) => new[] { connection.MetaInformation.CustomField1Value, connection.MetaInformation.CustomField2Value, connection.MetaInformation.CustomField3Value, connection.MetaInformation.CustomField4Value, connection.MetaInformation.CustomField5Value }.Any(text => Matches(text, data));
    }
}
