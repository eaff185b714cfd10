using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// A table of rows under named columns that every platform of the program reads alike
    /// (lists the user picks from, such as the displays of a VNC server).
    /// </summary>
    public class DataTable
    {
        public DataTable()
        {
            this.Rows = new DataRowCollection(this);
        }

        public List<DataColumn> Columns { get; } = new List<DataColumn>();

        public DataRowCollection Rows { get; }

        /// <summary>
        /// The index of the column with the name (case ignored), or -1.
        /// </summary>
        public int IndexOf(string columnName)
        {
            return this.Columns.FindIndex(column => string.Equals(column.ColumnName, columnName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
