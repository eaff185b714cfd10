namespace Core
{
    /// <summary>
    /// A named column of a DataTable.
    /// </summary>
    public class DataColumn
    {
        public DataColumn(string columnName)
        {
            this.ColumnName = columnName;
        }

        public string ColumnName { get; set; }

        public override string ToString()
        {
            return this.ColumnName;
        }
    }
}
