namespace Core
{
    /// <summary>
    /// A row of a DataTable: one value per column.
    /// </summary>
    public class DataRow
    {
        public DataRow(DataTable table, object[] values)
        {
            this.Table = table;
            this.ItemArray = values ?? new object[0];
        }

        public object[] ItemArray { get; }

        public DataTable Table { get; }

        /// <summary>
        /// The value of the column at the index; null past the values given.
        /// </summary>
        public object this[int columnIndex] => columnIndex >= 0 && columnIndex < this.ItemArray.Length ? this.ItemArray[columnIndex] : null;

        /// <summary>
        /// The value of the named column; null for an unknown column.
        /// </summary>
        public object this[string columnName] => this[this.Table?.IndexOf(columnName) ?? -1];
    }
}
