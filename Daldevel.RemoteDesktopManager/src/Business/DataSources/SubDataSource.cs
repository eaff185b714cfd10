using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// One part of a data source (log, security, attachments, ...); each kind of data source
    /// gives its own, which reach the store through Parent.
    /// </summary>
    public abstract class SubDataSource
    {
        /// <summary>
        /// Whether this data source offers the part; the base parts offer nothing.
        /// </summary>
        public virtual bool IsSupported => false;

        public BaseConnectionDataSource Parent { get; set; }

        /// <summary>
        /// An empty or non-Guid text gives DBNull, so the column is left empty.
        /// </summary>
        protected static object ToDBGuid(string value)
        {
            if (string.IsNullOrEmpty(value) || !Guid.TryParse(value, out var guid) || guid == Guid.Empty)
            {
                return DBNull.Value;
            }

            return guid;
        }

        /// <summary>
        /// The value as text for a text column: null gives DBNull, and a maxLength above zero
        /// cuts the text to that many characters.
        /// </summary>
        protected static object ToDBString(object value, int maxLength = 0)
        {
            if (value == null)
            {
                return DBNull.Value;
            }

            var text = value.ToString();
            return maxLength > 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }
}
