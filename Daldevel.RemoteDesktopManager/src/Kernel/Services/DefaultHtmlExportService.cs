using System;
using System.Collections.Generic;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The HTML export of entries: HtmlExportManager builds the pages and their rows; the
    /// label/value table rows that some entry types write are built here.
    /// </summary>
    public class DefaultHtmlExportService : IHtmlExportService
    {
        public string Export(List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            return HtmlExportManager.Export(connections, title, parameters);
        }

        /// <summary>
        /// A table row that holds only a label, across the label and value columns (a caption
        /// within a label/value table).
        /// </summary>
        public string GetLabelValueRow(string className, string labelValue)
        {
            return $"<tr><td class=\"label {className}\" colspan=\"2\">{labelValue.HtmlEncode()}</td></tr>";
        }

        /// <summary>
        /// The data as is when the parameters allow unprotected values, else encrypted with the
        /// export password (or masked in a ClearText export). The callers hand in data that is
        /// already HTML, so it is not encoded again.
        /// </summary>
        public string GetProtectedBlock(string data, HtmlExportParameters parameters)
        {
            return HtmlExportManager.GetProtectedBlock(data, parameters, false);
        }

        public string GetRowTable(string[] cols, string[][] rows)
        {
            return HtmlExportManager.GetRowTable(cols, rows);
        }

        public string ToDateString(DateTime? dateTime)
        {
            return HtmlExportManager.ToDateString(dateTime);
        }

        /// <summary>
        /// Like WriteItemContent, with the image style as a second class of the block.
        /// </summary>
        public void WriteItemContent(StringBuilder section, string htmlStyleName, string imageStyleName, StringBuilder div)
        {
            string styleName = string.IsNullOrEmpty(imageStyleName) ? htmlStyleName : $"{htmlStyleName} {imageStyleName}";
            HtmlExportManager.WriteItemContent(section, styleName, div);
        }

        public void WriteItemContent(StringBuilder sectionGeneral, string htmlStyleName, StringBuilder div)
        {
            HtmlExportManager.WriteItemContent(sectionGeneral, htmlStyleName, div);
        }

        public void WriteItemContentEnd(StringBuilder div)
        {
            HtmlExportManager.WriteItemContentEnd(div);
        }

        public void WriteItemContentStart(string htmlStyleName, StringBuilder div)
        {
            HtmlExportManager.WriteItemContentStart(htmlStyleName, div);
        }

        /// <summary>
        /// A label/value table row; unlike WriteRow it is written even when the value is empty.
        /// </summary>
        public void WriteLabelRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true)
        {
            string text = htmlEncode ? value.HtmlEncode() : value;
            body.AppendFormat("<tr><td class=\"label {0}\">{1}</td><td class=\"value {0}\">{2}</td></tr>", className, label, text);
        }

        public void WriteRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            HtmlExportManager.WriteRow(className, label, value, body, htmlEncode, preserveLineBreaks);
        }

        public void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false)
        {
            HtmlExportManager.WriteRowDate(className, label, date, body, longDateFormat);
        }

        public void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true)
        {
            HtmlExportManager.WriteRowDescription(className, label, value, body, skipEmpty, htmlEncode);
        }

        public void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.NONE)
        {
            HtmlExportManager.WriteRowHref(className, label, href, body, svgName, palette);
        }

        public void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            HtmlExportManager.WriteRowPassword(className, label, value, parameters, body, allowRevealPassword, htmlEncode, preserveLineBreaks);
        }

        public void WriteRowPhone(string className, string label, string phone, StringBuilder body)
        {
            HtmlExportManager.WriteRowPhone(className, label, phone, body);
        }

        public void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body)
        {
            HtmlExportManager.WriteRowSkype(className, label, phoneOrUsername, body);
        }

        public void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body)
        {
            HtmlExportManager.WriteRowTags(className, label, ilist, body);
        }
    }
}
