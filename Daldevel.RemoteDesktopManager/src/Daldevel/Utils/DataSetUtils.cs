using System;

namespace Daldevel.Utils
{
    /// <summary>
    /// Tests on the values that data sets and commands give back.
    /// </summary>
    public static class DataSetUtils
    {
        /// <summary>
        /// Whether the value is missing: null or DBNull.
        /// </summary>
        public static bool IsNullOrDBNull(object value)
        {
            return value == null || value == DBNull.Value;
        }
    }
}
