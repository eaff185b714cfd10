using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One criterion of an advanced search: a text (Value, matched as ExpressionOption says) or a
    /// period (BeginDate to EndDate), on the field SearchItemType names.
    /// </summary>
    public class SearchItemData
    {
        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public SearchItemText ExpressionOption { get; set; }

        public SearchItemType SearchItemType { get; set; }

        public string Value { get; set; }

        public bool IsIncluded(Connection connection)
        {
            return AdvancedSearchManager.GetDescriptor(this.SearchItemType)?.IsIncluded(connection, this) == true;
        }
    }
}
