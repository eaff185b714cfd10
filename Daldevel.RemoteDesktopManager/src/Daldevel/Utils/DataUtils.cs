using System;
using System.Data;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reading typed values out of data rows and readers, with DBNull and missing columns
    /// giving defaults.
    /// </summary>
    public static class DataUtils
    {
        public static bool GetBoolField(this DataRow row, string name, bool defaultValue = false)
        {
            var value = GetField(row, name);
            return value == null ? defaultValue : Convert.ToBoolean(value);
        }

        public static DateTime? GetDateTimeField(this DataRow row, string name)
        {
            var value = GetField(row, name);
            return value == null ? (DateTime?)null : Convert.ToDateTime(value);
        }

        /// <summary>
        /// The value of the column, or null when the row has no such column or holds DBNull.
        /// </summary>
        public static object GetField(this DataRow row, string name)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(name))
            {
                return null;
            }

            var value = row[name];
            return value == DBNull.Value ? null : value;
        }

        public static Guid GetGuidField(this DataRow row, string name)
        {
            return GetField(row, name).ToGuid();
        }

        public static Guid? GetNullGuidField(this DataRow row, string name)
        {
            var value = GetField(row, name);
            return value == null ? (Guid?)null : value.ToGuid();
        }

        public static int GetIntField(this DataRow row, string name, int defaultValue = 0)
        {
            var value = GetField(row, name);
            return value == null ? defaultValue : Convert.ToInt32(value);
        }

        public static string GetStringField(this DataRow row, string name, string defaultValue = null)
        {
            var value = GetField(row, name);
            return value == null ? defaultValue : value.ToString();
        }

        /// <summary>
        /// The ordinal of the column, or -1 when the reader has none of that name.
        /// </summary>
        public static int TryGetOrdinal(this IDataReader reader, string name)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
