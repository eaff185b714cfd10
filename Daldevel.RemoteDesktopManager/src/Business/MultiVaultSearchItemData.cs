using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One criterion of a search over several vaults: a text (Value, matched as
    /// ExpressionOption says) or a period (BeginDate to EndDate), on the field SearchItemType
    /// names.
    /// </summary>
    public class MultiVaultSearchItemData
    {
        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public SearchItemText ExpressionOption { get; set; }

        public SearchItemType SearchItemType { get; set; }

        public string Value { get; set; }
    }
}
