/*
 * Describes a custom entry that holds a variable list of name/value pairs and exports them to
 * HTML, XML and CSV. Each export first asks GetDataEntryConnectionTypeInfo about the connection.
 * If that returns null, HTML and XML fall back to the base implementation and the CSV methods
 * return null. Otherwise the pairs come from GetDataEntryOtherValues, and a null list yields no
 * items. The CSV columns are numbered per pair, so the column list and the value list both depend
 * on how many pairs the entry holds.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryOtherConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryOtherConnectionTypeDescriptor() : base(BusinessResources.DataEntryConnectionType_Custom, DataEntryConnectionType.Other, SvgNames.Other)
        {

        }

        public override DataEntryCategory Category
        {
            get { return DataEntryCategory.Component; }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters != null)
            {
                // The returned info is only tested against null and is not otherwise used.
                var dataEntryConnectionTypeInfo = GetDataEntryConnectionTypeInfo(connection);

                if (dataEntryConnectionTypeInfo != null)
                {
                    // Pairs are read once per export, and the same collection feeds every row.
                    var dataEntryOtherValues = connection.DataEntry.GetDataEntryOtherValues(null);
                    var div = new StringBuilder();
                    
                    HtmlExportService.WriteItemContentStart(HtmlStyleName, div);

                    div.Append("<table class=\"data-section\">");

                    div.Append("<thead><tr>");
                    div.AppendFormat("<th>{0}</th>", UIResources.lblName);
                    div.AppendFormat("<th>{0}</th>", UIResources.lblValue);
                    div.Append("</tr></thead>");

                    // With no pairs, the table keeps its header but gets no body.
                    if (dataEntryOtherValues != null)
                    {
                        div.Append("<tbody>");
                        dataEntryOtherValues.ToList().ForEach(dataEntryOtherValue =>
                        {
                            div.Append("<tr>");
                            div.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(dataEntryOtherValue.Name));

                            var encodedValue = Daldevel.Utils.HtmlUtils.HtmlEncode(dataEntryOtherValue.Value);

                            // Only values flagged IsProtected go through GetProtectedBlock. Names
                            // are never protected, and both names and values are HTML-encoded
                            // first.
                            div.AppendFormat("<td>{0}</td>", dataEntryOtherValue.IsProtected ? HtmlExportService.GetProtectedBlock(encodedValue, parameters) : encodedValue);

                            div.Append("</tr>");
                        });
                        div.Append("</tbody>");
                    }

                    div.Append("</table>");

                    HtmlExportService.WriteItemContentEnd(div);

                    return div.ToString();
                }

                // Reached when parameters are given but the connection has no type info.
                return base.ExportToHtml(connection, parameters);
                
            }
            // A null parameters object produces an empty string.
            return string.Empty;
        }

        public override string ExportToXml(Connection connection)
        {
            var sbXml = new StringBuilder();

            var dataEntryConnectionTypeInfo = GetDataEntryConnectionTypeInfo(connection);

            if (dataEntryConnectionTypeInfo != null)
            {
                var dataEntryOtherValues = connection.DataEntry.GetDataEntryOtherValues(null);
                sbXml.AppendLine("<Other>");
                sbXml.AppendLine("<Items>");


                if (dataEntryOtherValues != null)
                {
                    // Each pair becomes an Item element with its name and value. The IsProtected
                    // flag plays no part in the XML.
                    dataEntryOtherValues.ToList().ForEach(dataEntryOtherValue =>
                    {
                        sbXml.AppendLine("<Item>");
                        sbXml.AppendLine(GetXmlNode("OtherName", dataEntryOtherValue.Name));
                        sbXml.AppendLine(GetXmlNode("OtherValue", dataEntryOtherValue.Value));
                        sbXml.AppendLine("</Item>");
                    });
                }

                sbXml.AppendLine("</Items>");
                sbXml.AppendLine("</Other>");

                return sbXml.ToString();

            }

            return base.ExportToXml(connection);
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            var dataEntryConnectionTypeInfo = GetDataEntryConnectionTypeInfo(connection);

            if (dataEntryConnectionTypeInfo != null)
            {
                var dataEntryOtherValues = connection.DataEntry.GetDataEntryOtherValues(null);
                // As in the HTML and XML exports, a null GetDataEntryOtherValues result yields no
                // items.
                if (dataEntryOtherValues == null)
                {
                    return new string[0];
                }

                // Two columns per pair, numbered from 1. For example, three pairs give OtherName1,
                // OtherValue1, OtherName2, OtherValue2, OtherName3, OtherValue3.
                List<string> columns = new List<string>(dataEntryOtherValues.Length * 2);
                for (int i = 0; i < dataEntryOtherValues.Length; i++)
                {
                    var number = (i + 1).ToString();
                    columns.Add("OtherName" + number);
                    columns.Add("OtherValue" + number);
                }

                return columns.ToArray();
            }

            // Without type info this returns null, which differs from the empty array returned for
            // a null pair list.
            return null;
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntryConnectionTypeInfo = GetDataEntryConnectionTypeInfo(connection);

            if (dataEntryConnectionTypeInfo != null)
            {
                var dataEntryOtherValues = connection.DataEntry.GetDataEntryOtherValues(null);
                if (dataEntryOtherValues == null)
                {
                    return new string[0];
                }

                List<string> values = new List<string>(dataEntryOtherValues.Length * 2);

                // Appends each name and then its value, matching the column order from
                // GetCsvColumns. The two arrays stay aligned only when both are built from the
                // same pair list.
                dataEntryOtherValues.ForEach(dataEntryOtherValue =>
                {
                    values.Add(dataEntryOtherValue.Name);
                    values.Add(dataEntryOtherValue.Value);
                });

                return values.ToArray();
            }

            return null;
        }
    }
}
