using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// The rows of a DataTable.
    /// </summary>
    public class DataRowCollection : List<DataRow>
    {
        private readonly DataTable table;

        public DataRowCollection(DataTable table)
        {
            this.table = table;
        }

        /// <summary>
        /// Adds a row holding the values, one per column in the order of the columns.
        /// </summary>
        public DataRow Add(params object[] values)
        {
            var row = new DataRow(this.table, values);
            base.Add(row);
            return row;
        }
    }
}
