using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// A comma-separated table built row by row and written as a file; a value holding a comma,
    /// a quote or a line break is quoted, its quotes doubled.
    /// </summary>
    public class Csv
    {
        private readonly List<string[]> rows = new List<string[]>();

        public void AddRow(params string[] values)
        {
            this.rows.Add(values ?? new string[0]);
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (var row in this.rows)
            {
                text.Append(string.Join(",", row.Select(Escape))).Append("\r\n");
            }

            return text.ToString();
        }

        /// <summary>
        /// Writes the table in UTF-8, replacing the file.
        /// </summary>
        public void WriteToFile(string fileName)
        {
            File.WriteAllText(fileName, this.ToString(), new UTF8Encoding(false));
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
