using System.Collections.Generic;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the HTML of the data source information page: a header, then tables of label and
    /// value rows. Texts are HTML-encoded.
    /// </summary>
    public static class DataSourceInformationManager
    {
        public static void AddHeader(StringBuilder sb, string text)
        {
            sb.AppendLine($"      <h2>{Encode(text)}</h2>");
        }

        /// <summary>
        /// A row of column headers with the given CSS class.
        /// </summary>
        public static void AddHeaderRow(StringBuilder sb, IEnumerable<string> columns, string cssClass)
        {
            sb.Append("        <tr>");
            foreach (var column in columns)
            {
                sb.Append($"<th class=\"{cssClass}\">{Encode(column)}</th>");
            }

            sb.AppendLine("</tr>");
        }

        /// <summary>
        /// An empty spacer row across the given number of columns.
        /// </summary>
        public static void AddRow(StringBuilder sb, int columnCount)
        {
            sb.AppendLine($"        <tr class=\"separator\"><td colspan=\"{columnCount}\">&nbsp;</td></tr>");
        }

        /// <summary>
        /// A label and a yes/no value.
        /// </summary>
        public static void AddRow(StringBuilder sb, string label, bool value)
        {
            AddRow(sb, label, LocalizationService.GetYesNo(value));
        }

        /// <summary>
        /// A label and a value, an optional third column, and an optional hint shown when the
        /// pointer rests on the value. The label may hold markup (an indent); the rest is encoded.
        /// </summary>
        public static void AddRow(StringBuilder sb, string label, string value, string extra = null, string hint = null)
        {
            var title = string.IsNullOrEmpty(hint) ? string.Empty : $" title=\"{Encode(hint)}\"";
            sb.Append($"        <tr><td class=\"label\">{label}</td><td class=\"value\"{title}>{EncodeKeepingSpaces(value)}</td>");
            if (extra != null)
            {
                sb.Append($"<td class=\"value\">{Encode(extra)}</td>");
            }

            sb.AppendLine("</tr>");
        }

        /// <summary>
        /// A row of values: the first column with firstCssClass, the others with cssClass.
        /// </summary>
        public static void AddRow(StringBuilder sb, IEnumerable<string> columns, string firstCssClass, string cssClass)
        {
            sb.Append("        <tr>");
            var first = true;
            foreach (var column in columns)
            {
                sb.Append($"<td class=\"{(first ? firstCssClass : cssClass)}\">{Encode(column)}</td>");
                first = false;
            }

            sb.AppendLine("</tr>");
        }

        public static void BeginTable(StringBuilder sb, string title = null)
        {
            if (!string.IsNullOrEmpty(title))
            {
                sb.AppendLine($"      <h3>{Encode(title)}</h3>");
            }

            sb.AppendLine("      <table>");
        }

        public static void EndTable(StringBuilder sb)
        {
            sb.AppendLine("      </table>");
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// Encodes the text but keeps the non-breaking spaces that indent it.
        /// </summary>
        private static string EncodeKeepingSpaces(string text)
        {
            return Encode(text).Replace("&amp;nbsp;", "&nbsp;");
        }
    }
}
