/*
 * Declares HTML export helpers. Export turns a list of connections, a title and
 * HtmlExportParameters into one string. The Write methods return void and take a StringBuilder, so
 * their output goes into the builder the caller passes. A caller builds a page by making these
 * calls in turn on the same builders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IHtmlExportService : IService
    {
        string Export(List<Connection> connections, string title, HtmlExportParameters parameters);

        string GetLabelValueRow(string className, string labelValue);

        string GetProtectedBlock(string data, HtmlExportParameters parameters);

        string GetRowTable(string[] cols, string[][] rows);

        /// <summary>
        /// Accepts a nullable DateTime, so callers may pass null.
        /// </summary>
        string ToDateString(DateTime? dateTime);

        void WriteItemContent(StringBuilder section, string htmlStyleName, string imageStyleName, StringBuilder div);

        void WriteItemContent(StringBuilder sectionGeneral, string htmlStyleName, StringBuilder div);

        /// <summary>
        /// WriteItemContentStart takes a style name and the div builder, while WriteItemContentEnd
        /// takes only the builder, so the two calls are paired by passing the same div.
        /// </summary>
        void WriteItemContentEnd(StringBuilder div);

        void WriteItemContentStart(string htmlStyleName, StringBuilder div);

        void WriteLabelRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true);

        void WriteRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true, bool preserveLineBreaks = false);

        void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false);

        void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true);

        /// <summary>
        /// palette defaults to ImagePaletteType.NONE, so callers can leave out both icon arguments.
        /// </summary>
        void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.NONE);

        /// <summary>
        /// Takes HtmlExportParameters in the same way as GetProtectedBlock; allowRevealPassword
        /// defaults to false and htmlEncode defaults to true.
        /// </summary>
        void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false, bool htmlEncode = true, bool preserveLineBreaks = false);

        void WriteRowPhone(string className, string label, string phone, StringBuilder body);

        void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body);

        void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body);
    }
}
