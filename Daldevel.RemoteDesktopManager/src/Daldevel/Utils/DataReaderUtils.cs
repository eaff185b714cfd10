using System;
using System.Data;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reading typed values out of a data reader's current row, DBNull giving a default.
    /// </summary>
    public static class DataReaderUtils
    {
        public static int ReadInt(this IDataReader reader, int index, int defaultValue = 0)
        {
            return reader.IsDBNull(index) ? defaultValue : Convert.ToInt32(reader.GetValue(index));
        }

        /// <summary>
        /// The value as text; null for DBNull.
        /// </summary>
        public static string ReadString(this IDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index));
        }
    }
}
