/*
 * Gives static access to the HTML export of entries and the writers that build its parts. Each
 * member forwards its arguments unchanged to the IHtmlExportService registered with
 * ServiceLocator. Export returns a whole document, and the Get members return HTML fragments. The
 * Write members instead append to a StringBuilder the caller owns, so several of them can be
 * combined into one body or section.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The HTML export of entries and its row writers, as the registered IHtmlExportService
    /// provides them.
    /// </summary>
    public static class HtmlExportService
    {
        /// <summary>
        /// The service is found with Get on every access, with no fallback. The OnePasswordService
        /// class, by contrast, falls back to a built-in default.
        /// </summary>
        private static IHtmlExportService Service => ServiceLocator.Get<IHtmlExportService>();

        public static string Export(List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            return Service.Export(connections, title, parameters);
        }

        public static string GetLabelValueRow(string className, string labelValue)
        {
            return Service.GetLabelValueRow(className, labelValue);
        }

        public static string GetProtectedBlock(string data, HtmlExportParameters parameters)
        {
            return Service.GetProtectedBlock(data, parameters);
        }

        public static string GetRowTable(string[] cols, string[][] rows)
        {
            return Service.GetRowTable(cols, rows);
        }

        public static string ToDateString(DateTime? dateTime)
        {
            return Service.ToDateString(dateTime);
        }

        public static void WriteItemContent(StringBuilder section, string htmlStyleName, string imageStyleName, StringBuilder div)
        {
            Service.WriteItemContent(section, htmlStyleName, imageStyleName, div);
        }

        public static void WriteItemContent(StringBuilder sectionGeneral, string htmlStyleName, StringBuilder div)
        {
            Service.WriteItemContent(sectionGeneral, htmlStyleName, div);
        }

        public static void WriteItemContentEnd(StringBuilder div)
        {
            Service.WriteItemContentEnd(div);
        }

        public static void WriteItemContentStart(string htmlStyleName, StringBuilder div)
        {
            Service.WriteItemContentStart(htmlStyleName, div);
        }

        /// <summary>
        /// htmlEncode defaults to true and is forwarded as given, as it is in WriteRow,
        /// WriteRowDescription and WriteRowPassword.
        /// </summary>
        public static void WriteLabelRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true)
        {
            Service.WriteLabelRow(className, label, value, body, htmlEncode);
        }

        /// <summary>
        /// preserveLineBreaks defaults to false, so keeping line breaks has to be requested.
        /// </summary>
        public static void WriteRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            Service.WriteRow(className, label, value, body, htmlEncode, preserveLineBreaks);
        }

        public static void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false)
        {
            Service.WriteRowDate(className, label, date, body, longDateFormat);
        }

        /// <summary>
        /// skipEmpty defaults to true and is passed on unchanged.
        /// </summary>
        public static void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true)
        {
            Service.WriteRowDescription(className, label, value, body, skipEmpty, htmlEncode);
        }

        /// <summary>
        /// By default no SVG name and the NONE palette are passed.
        /// </summary>
        public static void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.NONE)
        {
            Service.WriteRowHref(className, label, href, body, svgName, palette);
        }

        /// <summary>
        /// allowRevealPassword defaults to false, so a password is only revealed when the caller
        /// asks for it.
        /// </summary>
        public static void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            Service.WriteRowPassword(className, label, value, parameters, body, allowRevealPassword, htmlEncode, preserveLineBreaks);
        }

        public static void WriteRowPhone(string className, string label, string phone, StringBuilder body)
        {
            Service.WriteRowPhone(className, label, phone, body);
        }

        public static void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body)
        {
            Service.WriteRowSkype(className, label, phoneOrUsername, body);
        }

        public static void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body)
        {
            Service.WriteRowTags(className, label, ilist, body);
        }
    }
}
