/*
 * Base of the advanced-search criteria. A subclass either supplies the text to examine through
 * GetText and lets IsIncluded match it, or it overrides IsIncluded for dates or for several
 * fields, reusing InPeriod and Matches.
 */
using System;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An advanced search criterion: the entry's field it looks at (GetText) and how a value
    /// matches it; the text kinds compare without case.
    /// </summary>
    public abstract class SearchDescriptor
    {
        public abstract SearchItemType SearchItemType { get; }

        public virtual bool IsIncluded(Connection connection, SearchItemData data)
        {
            return Matches(this.GetText(connection), data);
        }

        protected virtual string GetText(Connection connection)
        {
            return null;
        }

        protected static bool InPeriod(DateTime? date, SearchItemData data)
        {
            // Both bounds are inclusive, and a missing date never falls in the period.
            return date != null && date >= data.BeginDate && date <= data.EndDate;
        }

        protected static bool Matches(string text, SearchItemData data)
        {
            // Nulls become empty strings. An empty search value therefore matches every text under
            // StartBy, EndWith and contains, but only empty text under Exact. For example,
            // "Server01" searched with "server" matches StartBy but not EndWith.
            text = text ?? string.Empty;
            var value = data.Value ?? string.Empty;
            switch (data.ExpressionOption)
            {
                case SearchItemText.Exact:
                    return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
                case SearchItemText.StartBy:
                    return text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case SearchItemText.EndWith:
                    return text.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                default:
                    // Contains uses the current culture, while the other three options compare
                    // ordinally.
                    return CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, value, CompareOptions.IgnoreCase) >= 0;
            }
        }
    }
}
