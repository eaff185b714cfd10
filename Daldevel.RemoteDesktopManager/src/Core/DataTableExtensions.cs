using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Core
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// A table with a column per public property of T and a row per item.
        /// </summary>
        public static DataTable ToPortableDataTable<T>(this IEnumerable<T> items)
        {
            var table = new DataTable();
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            table.Columns.AddRange(properties.Select(p => new DataColumn(p.Name)));
            foreach (var item in items ?? Enumerable.Empty<T>())
            {
                table.Rows.Add(properties.Select(p => p.GetValue(item)).ToArray());
            }

            return table;
        }
    }
}
