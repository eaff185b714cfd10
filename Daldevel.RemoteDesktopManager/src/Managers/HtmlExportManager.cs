/*
 * Builds one self-contained HTML page from a list of connection entries. Export renders the body
 * first through WriteEntries, then wraps it in a head that holds the title, a stylesheet chosen by
 * the appearance setting and, when an export password is set, a localized decryption script.
 * WriteEntries sends each entry by its ConnectionType to a Generate method, which writes a title
 * block, a general section, a type-specific section from a descriptor's ExportToHtml, an
 * additional-info section, and the same blocks for each direct child. The public Get methods
 * return markup strings, and the Write methods append rows to a caller's StringBuilder and skip
 * empty values. Secret values are shown plainly, masked, or encrypted with the export password,
 * depending on HtmlExportParameters.
 */
using Daldevel.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Java.Resources;
using Daldevel.Drawing.Imaging;
using Daldevel.Web;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Java.Business;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Holds no state of its own; every builder, descriptor list and parameters object is passed in
    /// by the caller and shared down the call chain.
    /// </summary>
    public static class HtmlExportManager
    {
        /// <summary>
        /// Returns the finished document as one string, with the body markup placed after the
        /// closing head tag.
        /// </summary>
        public static string Export(List<Connection> connections, string title, HtmlExportParameters parameters)
        {
            // The Generate methods read parameters.Mode without a null check, so a null argument
            // is replaced by defaults before any rendering starts.
            if (parameters == null)
            {
                parameters = new HtmlExportParameters();
            }
            StringBuilder htmlExported = new StringBuilder();
            StringBuilder body = new StringBuilder();
            // These two lists travel through every section writer, and each distinct connector or
            // data-entry descriptor used during rendering is added to them once.
            List<ConnectionConnectorDescriptor> connectionTypeDescriptors = new List<ConnectionConnectorDescriptor>();
            List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors = new List<DataEntryConnectionTypeDescriptor>();

            // Rendering the body first fills the descriptor lists. The body text already holds its
            // own body open and close tags, added by WriteEntries.
            WriteEntries(connections, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, body, parameters);

            htmlExported.AppendLine("<!doctype html>");
            htmlExported.AppendLine("<html>");
            htmlExported.AppendLine("<head>");
            // AppendFormat adds no line break after the title. A null title gives an empty title
            // element.
            htmlExported.AppendFormat("<title>{0}</title>", title?.HtmlEncode());
            htmlExported.AppendLine("<meta charset=\"UTF-8\">");

            string htmlStylePath;
            // Light and any value not listed here both use the same default stylesheet path.
            switch (parameters.Appearance)
            {
                case HtmlExportAppearance.Black:
                    htmlStylePath = "Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";
                    break;

                case HtmlExportAppearance.Dark:
                    htmlStylePath = "Daldevel.RemoteDesktopManager.Resources.CSS.dark.ExportHtmlStyleDark.css";
                    break;

                case HtmlExportAppearance.Light:
                    htmlStylePath = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                    break;

                default:
                    htmlStylePath = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
                    break;
            }

            // The stylesheet text is fetched by resource name, passed through PrepareCssText, and
            // then written straight into the head.
            string style = ReportDescriptor.GetCssText(htmlStylePath, new Guid("{66079BB7-D174-4E0A-895B-CC9025F52975}"), true);
            style = ManifestManager.PrepareCssText(style);
            htmlExported.Append(style);
            htmlExported.AppendLine();
            StringBuilder js = new StringBuilder();
            // The SecureString is turned into plain text only to test it for emptiness. The script
            // is added only when an export password exists, which is also the condition under
            // which row values are encrypted.
            if (string.IsNullOrEmpty(Daldevel.Utils.StringUtils.FromSecureString(parameters.Password)) == false)
            {
                js.Append(ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.Javascript.jsencryption.js"));
                // Each %Name% token in the script text is replaced, at every occurrence, with the
                // matching localized UI string before the script is added to the head.
                js.Replace("%PleaseEnterThePassword%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblPleaseEnterThePassword);
                js.Replace("%InvalidDecryptionKey%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblInvalidPassword);
                js.Replace("%EnterPassword%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblEnterPassword);
                js.Replace("%Cancel%", Daldevel.RemoteDesktopManager.Properties.UIResources.butCancel);
                js.Replace("%OK%", Daldevel.RemoteDesktopManager.Properties.UIResources.butOk);
                js.Replace("%BadKey%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblBadKey);
                js.Replace("%DecryptionErrorMaybeBadCipher%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblDecryptionErrorMaybeBadCipher);
                js.Replace("%DecryptionErrorMaybeBadKey%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblDecryptionErrorMaybeBadKey);
                js.Replace("%InvalidKeySizeSpecified%", Daldevel.RemoteDesktopManager.Properties.UIResources.lblInvalidKeySizeSpecified);
                htmlExported.Append(js);
            }

            htmlExported.AppendLine("</head>");
            htmlExported.Append(body);
            htmlExported.AppendLine("</html>");

            return htmlExported.ToString();
        }

        /// <summary>
        /// Uses the entry's custom bitmap when it has an image and an MD5, embedding it as a base64
        /// PNG. Otherwise it uses the resource SVG in the descriptor's palette, or UseGivenPalette
        /// when no descriptor is found. If that lookup is empty, it falls back to a custom SVG
        /// colored by the hex code stored for the image name.
        /// </summary>
        public static string GetImageFromConnection(Connection connection)
        {
            string iconRaw;

            if (connection.HasImage && string.IsNullOrEmpty(connection.ImageMD5) == false)
            {
                iconRaw = $"<image src=\"data:image/png;base64,{GetImageToBase64(GetLargeImage(connection))}\" />";
            }
            else
            {
                var descriptor = ConnectionTypeManager.GetDescriptor(connection);
                iconRaw = ImageResources.GetSvgRaw(connection.SvgName, descriptor?.ImagePaletteType ?? ImagePaletteType.UseGivenPalette);
                if (string.IsNullOrEmpty(iconRaw))
                {
                    string colorCode = CustomImageManager.GetCustomImageColorHex(connection.ImageName);
                    iconRaw = ImageResources.GetCustomSvgRaw(connection.SvgName, colorCode);
                }
            }

            return iconRaw;
        }

        /// <summary>
        /// Concatenates the icon, the label, the value and the action markup without escaping, so
        /// callers must pass markup that is already encoded. A null icon or action appends nothing,
        /// because StringBuilder ignores null strings.
        /// </summary>
        public static string GetRow(string label, string value, string icon = "", string action = "")
        {
            StringBuilder row = new StringBuilder();

            row.AppendLine("<div class=\"data-section\">");
            row.Append(icon);
            row.AppendLine("   <div class=\"data-section--label-holder\">");
            row.Append(label);
            row.Append(value);
            row.AppendLine("    </div>");
            row.Append(action);
            row.AppendLine("</div>");

            return row.ToString();
        }

        /// <summary>
        /// Returns an empty string when rows is null or has no items, so no empty table is written.
        /// For example, cols {"A","B"} and rows {{"1","2"}} give a thead of
        /// "&lt;th&gt;A&lt;/th&gt;\r\n&lt;th&gt;B&lt;/th&gt;" and one tr holding
        /// "&lt;th&gt;1&lt;/th&gt;\r\n&lt;th&gt;2&lt;/th&gt;". Cell text is inserted as given.
        /// </summary>
        public static string GetRowTable(string[] cols, string[][] rows)
        {
            if (rows == null || rows.Any() == false)
            {
                return string.Empty;
            }

            StringBuilder table = new StringBuilder();
            table.Append("<div class=\"table-holder\">");
            table.Append("<table class=\"data-section\">");
            table.Append("<thead><tr>");

            table.Append(string.Join("\r\n", cols.Select(col => $"<th>{col}</th>")));
            
            table.Append("</tr></thead>");
            table.Append("<tbody>");


            table.Append(string.Join("\r\n", rows.Select(row => $"<tr>{string.Join("\r\n", row.Select(col => $"<th>{col}</th>"))}</tr>")));

            table.Append("</tbody>");
            table.Append("</table>");
            table.Append("</div>");

            return table.ToString();
        }

        /// <summary>
        /// Tries the built-in SVG first, then a custom SVG with the same palette. A result that is
        /// empty or only whitespace returns an empty string instead of an empty icon div.
        /// </summary>
        public static string GetRowIcon(string svgName, ImagePaletteType palette)
        {
            string iconRaw = ImageResources.GetSvgRaw(svgName, palette);
            if (string.IsNullOrEmpty(iconRaw))
            {
                iconRaw = ImageResources.GetCustomSvgRaw(svgName, palette);
            }
            if (string.IsNullOrWhiteSpace(iconRaw))
            {
                return string.Empty;
            }
            else
            {
                return $"<div class=\"data-section--icon\">{iconRaw}</div>";
            }
        }

        /// <summary>
        /// Inserts the label and the title attribute verbatim. Callers pass localized resource
        /// strings here.
        /// </summary>
        public static string GetRowLabel(string label, string className = "", string title = "")
        {
            return $"<div title=\"{title}\" class=\"data-section--label {className}\"><span>{label}</span></div>";
        }

        /// <summary>
        /// With htmlEncode on, the value is encoded. It is first run through TrimIllegalPathChars
        /// unless preserveLineBreaks is set, in which case it is kept whole and the preserveBreaks
        /// class is added. With htmlEncode off, the value is inserted raw, which is how prebuilt
        /// links and dates are passed in.
        /// </summary>
        public static string GetRowValue(string value, string className = "", bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            return $"<div class=\"data-section--value {(preserveLineBreaks ? "preserveBreaks" : string.Empty)} {className}\">{(htmlEncode ? (preserveLineBreaks ? value : value.TrimIllegalPathChars()).HtmlEncode() : value)}</div>";
        }

        /// <summary>
        /// Wraps already-built button markup in the action container that GetRow places after the
        /// label holder.
        /// </summary>
        public static string GetRowAction(string action)
        {
            StringBuilder row = new StringBuilder();

            row.AppendLine("<div class=\"data-section--action\">");
            row.Append(action);
            row.AppendLine("</div>");

            return row.ToString();
        }

        /// <summary>
        /// Encodes only the href. The svg markup goes in raw, and the link opens in a new tab.
        /// </summary>
        public static string GetRowActionButtonHref(string href, string svg)
        {
            StringBuilder row = new StringBuilder();

            row.AppendFormat(
            @"<span class=""data-action-button"">
			                <a href=""{0}"" target=""_blank"" class=""ui-button"">
						        {1}
					        </a>
                            </span>", href?.HtmlEncode(), svg);

            return row.ToString();
        }

        /// <summary>
        /// The action string goes into the onclick attribute unencoded. WriteRowPassword passes a
        /// decryptText call built from a generated GUID.
        /// </summary>
        public static string GetRowActionButton(string action, string svg)
        {
            StringBuilder row = new StringBuilder();

            row.AppendFormat(
            @"<span class=""data-action-button"">
			                <button onclick=""{0}"" class=""ui-button"" >
						        {1}
					        </button>
                            </span>", action, svg);

            return row.ToString();
        }
        
        /// <summary>
        /// When text is null, the href itself becomes the link text, and both are encoded.
        /// WriteRowPhone passes the bare number as text, so "tel:123" shows as "123".
        /// </summary>
        public static string GetRowValueHref(string href, string text = null)
        {
            return $"<a href=\"{href?.HtmlEncode()}\" target=\"_blank\" class=\"link\">{(text ?? href).HtmlEncode()}</a>";
        }

        /// <summary>
        /// The id is used both as the span id and as the decryptText argument. The ciphertext sits
        /// in the data attribute, and six filled circles stand in for the hidden value.
        /// </summary>
        public static string GetRowValuePassword(string data, string id)
        {
            var row = String.Format(@"<span id=""{0}"" data=""{1}"">
                                        <a class=""encrypted"" onclick=""javascript:decryptText('{0}')"">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</a>
                                    </span>", id, data);
            return row;
        }

        /// <summary>
        /// Uses the long or short pattern from FormatManager, in the current culture.
        /// </summary>
        public static string GetRowValueDate(DateTime dateTime, bool longDateFormat = false)
        {
            return dateTime.ToString(FormatManager.GetDateFormat(longDateFormat));
        }

        /// <summary>
        /// Parses with the en-US culture, so the text is read month-first whatever the machine
        /// culture is. Blank or unparseable input returns an empty string rather than throwing.
        /// </summary>
        public static string GetRowValueDate(string dateTime, bool longDateFormat = false)
        {
            if (string.IsNullOrWhiteSpace(dateTime))
                return string.Empty;
            DateTime date;
            CultureInfo provider = new CultureInfo("en-US");
            if (DateTime.TryParse(dateTime, provider, DateTimeStyles.None, out date))
            {
                return GetRowValueDate(date, longDateFormat);
            }
            return string.Empty;
        }

        /// <summary>
        /// Always adds the preserveBreaks class and never trims characters, unlike GetRowValue, so
        /// multi-line descriptions keep every character.
        /// </summary>
        public static string GetRowValueDescription(string value, string className, bool htmlEncode = true)
        {
            string body = htmlEncode ? value.HtmlEncode() : value;

            return $"<div class=\"data-section--value preserveBreaks {className}\">{body}</div>";
        }

        /// <summary>
        /// Returns an empty string for empty data or null parameters. When there is no export
        /// password and unencrypted output is allowed, it returns the data as is, encoded if
        /// requested.
        /// </summary>
        public static string GetProtectedBlock(string data, HtmlExportParameters parameters, bool htmlEncode = true)
        {
            if (string.IsNullOrEmpty(data) || parameters == null)
            {
                return string.Empty;
            }
            if (Daldevel.Utils.StringUtils.IsNullOrEmpty(parameters.Password) && parameters.AllowUnencryptedPassword)
            {
                return htmlEncode ? data.HtmlEncode() : data;
            }

            // In ClearText mode only the mask is emitted, and the data itself is never written to
            // the page.
            if (parameters.Mode == HtmlExportMode.ClearText)
            {
                return "<span class=\"encrypted\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
            }

            // A new GUID per block keeps element ids unique within the page. The link and the
            // button both pass this id, so they act on the same span.
            string id = Guid.NewGuid().ToString();
            // Encoding happens before encryption, so the ciphertext decrypts to text that is
            // already HTML-safe.
            string html =
                $@"  <span class=""data-action-button"">
                        <span id=""{id}"" data=""{EncryptionUtils.GibberishAesEncrypt(htmlEncode ? data.HtmlEncode() : data, Daldevel.Utils.StringUtils.FromSecureString(parameters.Password))}"">
                            <a class=""encrypted"" onclick=""javascript:decryptText('{id}')"">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</a>
                        </span>
					    <button class=""ui-button"" onclick=""javascript:decryptText('{id}')"">
						    <svg id=""view"" viewBox=""0 0 72 72"">
						      <path d=""M37.2 13.8h-1.1-.1H34.8C17.5 14.6 4.6 34.4 3.6 36c1 1.6 13.9 21.4 31.2 22.2H37.2C54.5 57.4 68.4 36 68.4 36c-1-1.6-13.9-21.4-31.2-22.2zm-1 5.6c6.4 0 12 3.6 14.8 8.8-3.5-.9-8.5-1.9-14.4-2H35c-5.4.1-10 .9-13.5 1.8 2.9-5.2 8.4-8.6 14.7-8.6zm0 33.7c-9.3 0-16.9-7.5-16.9-16.9 0-1 .1-2 .3-3 2.6-.8 6.8-1.9 12.1-2.3-1.5 1.3-2.5 3.2-2.5 5.3 0 3.8 3.1 6.9 6.9 6.9 3.8 0 6.9-3.1 6.9-6.9 0-2.1-.9-3.9-2.4-5.2 5.5.5 9.7 1.7 12.1 2.5.1.9.2 1.8.2 2.7.1 9.4-7.4 16.9-16.7 16.9z""></path>
						    </svg>
					    </button>
                    </span>"; 

            return html;
        }

        /// <summary>
        /// A null value gives an empty string. A present value is formatted with the short date
        /// pattern.
        /// </summary>
        public static string ToDateString(DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                return dateTime.GetValueOrDefault().ToString(FormatManager.GetDateFormat(false));
            }
            return string.Empty;
        }

        /// <summary>
        /// Skips sections that are null or empty, so no empty container div is written. ToString is
        /// called only to test for emptiness.
        /// </summary>
        public static void WriteItemContent(StringBuilder section, string htmlStyleName, StringBuilder div)
        {
            if (section == null || string.IsNullOrEmpty(section.ToString()))
            {
                return;
            }

            WriteItemContentStart(htmlStyleName, div);
            div.Append(section);
            WriteItemContentEnd(div);
        }

        /// <summary>
        /// Closes the container opened by WriteItemContentStart, and the two must be called in
        /// pairs. A null builder is ignored.
        /// </summary>
        public static void WriteItemContentEnd(StringBuilder div)
        {
            div?.Append("</div>");
        }

        public static void WriteItemContentStart(string htmlStyleName, StringBuilder div)
        {
            div?.Append(GetItemContentStart(htmlStyleName));
        }

        /// <summary>
        /// For example, "General" gives the class list "data-section-container General", which the
        /// stylesheet can target per section.
        /// </summary>
        public static string GetItemContentStart(string htmlStyleName)
        {
            return $@"<div class=""data-section-container {htmlStyleName}"">";
        }

        /// <summary>
        /// Writes nothing for a null or empty value. A value of only whitespace is still written as
        /// a row.
        /// </summary>
        public static void WriteRow(string className, string label, string value, StringBuilder body, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            body.Append(GetRow(GetRowLabel(label, className), GetRowValue(value, className, htmlEncode, preserveLineBreaks)));
        }

        /// <summary>
        /// Skips both null and DateTime.MinValue, so a default, unset date produces no row. The
        /// formatted date is passed with htmlEncode off.
        /// </summary>
        public static void WriteRowDate(string className, string label, DateTime? date, StringBuilder body, bool longDateFormat = false)
        {
            if (date != null && date != DateTime.MinValue)
            {
                body.Append(GetRow(GetRowLabel(label, className), GetRowValue(GetRowValueDate(date.Value, longDateFormat), className, false)));
            }
        }

        /// <summary>
        /// With skipEmpty on, values that are blank or only whitespace produce no row.
        /// </summary>
        public static void WriteRowDescription(string className, string label, string value, StringBuilder body, bool skipEmpty = true, bool htmlEncode = true)
        {
            if (skipEmpty && string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            body.Append(GetRow(GetRowLabel(label, className), GetRowValueDescription(value, className, htmlEncode)));
        }

        /// <summary>
        /// The link from GetRowValueHref is already encoded, so GetRowValue is told not to encode
        /// it again. The action button always uses the OpenWeb icon, while svgName and palette only
        /// choose the leading icon.
        /// </summary>
        public static void WriteRowHref(string className, string label, string href, StringBuilder body, string svgName = "", ImagePaletteType palette = ImagePaletteType.Context)
        {
            if (string.IsNullOrEmpty(href))
            {
                return;
            }
            string svg = ImageResources.GetSvgRaw(SvgNames.OpenWeb, ImagePaletteType.Context);

            body.Append(GetRow(GetRowLabel(label, className), GetRowValue(GetRowValueHref(href), className, false), GetRowIcon(svgName, palette), GetRowAction(GetRowActionButtonHref(href, svg))));
        }

        /// <summary>
        /// Writes nothing when the value is empty, the parameters are null, or
        /// IncludeConnectionPassword is false. Otherwise one of three branches sets html, and if
        /// none of them applies the row is written with its label and an empty value.
        /// </summary>
        public static void WriteRowPassword(string className, string label, string value, HtmlExportParameters parameters, StringBuilder body, bool allowRevealPassword = false, bool htmlEncode = true, bool preserveLineBreaks = false)
        {
            if (string.IsNullOrEmpty(value) || parameters == null || parameters.IncludeConnectionPassword == false)
            {
                return;
            }
            string html = string.Empty;
            string action = null;
            if (Daldevel.Utils.StringUtils.IsNullOrEmpty(parameters.Password) && parameters.AllowUnencryptedPassword)
            {
                // Any encoding is done here, and GetRowValue is called with htmlEncode off, so
                // TrimIllegalPathChars is never applied to secret values.
                html = GetRowValue(htmlEncode ? value.HtmlEncode() : value, className, false, preserveLineBreaks);
            }
            else if (allowRevealPassword && parameters.Mode != HtmlExportMode.ClearText)
            {
                // The same GUID links the encrypted span and the reveal button's onclick, so each
                // revealable row needs its own id.
                string id = Guid.NewGuid().ToString();
                string onclick = $"javascript:decryptText('{id}')";

                html = GetRowValue(GetRowValuePassword(EncryptionUtils.GibberishAesEncrypt(htmlEncode ? value.HtmlEncode() : value, Daldevel.Utils.StringUtils.FromSecureString(parameters.Password)), id), className, false, preserveLineBreaks);
                action = GetRowAction(GetRowActionButton(onclick, $@"<svg id=""view"" viewBox=""0 0 72 72"">
						              <path d=""M37.2 13.8h-1.1-.1H34.8C17.5 14.6 4.6 34.4 3.6 36c1 1.6 13.9 21.4 31.2 22.2H37.2C54.5 57.4 68.4 36 68.4 36c-1-1.6-13.9-21.4-31.2-22.2zm-1 5.6c6.4 0 12 3.6 14.8 8.8-3.5-.9-8.5-1.9-14.4-2H35c-5.4.1-10 .9-13.5 1.8 2.9-5.2 8.4-8.6 14.7-8.6zm0 33.7c-9.3 0-16.9-7.5-16.9-16.9 0-1 .1-2 .3-3 2.6-.8 6.8-1.9 12.1-2.3-1.5 1.3-2.5 3.2-2.5 5.3 0 3.8 3.1 6.9 6.9 6.9 3.8 0 6.9-3.1 6.9-6.9 0-2.1-.9-3.9-2.4-5.2 5.5.5 9.7 1.7 12.1 2.5.1.9.2 1.8.2 2.7.1 9.4-7.4 16.9-16.7 16.9z""></path>
						            </svg>"));
            }
            else if (parameters.Mode == HtmlExportMode.ClearText)
            {
                html = "<span class=\"encrypted\">&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;&#x25CF;</span>";
            }

            // The icon is null, so GetRow appends nothing in the icon slot, and the action is null
            // in every branch except the reveal branch.
            body.Append(GetRow(GetRowLabel(label, className), html, null, action));

        }

        public static void WriteRowPhone(string className, string label, string phone, StringBuilder body)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return;
            }
            // The tel: scheme makes both the value link and the action button open the device's
            // dialer with this number.
            string onclick = $"tel:{phone}";
            body.Append(GetRow(GetRowLabel(label, className),
                GetRowValue(GetRowValueHref(onclick, phone), className, false),
                null,
                GetRowAction(GetRowActionButtonHref(onclick, @"<svg id=""phone"" viewBox=""0 0 72 72"">
                                  <path d=""M48.9 42.5l-5.6 4.8c-1.1-.7-2.7-1.8-4.9-3.6-2.1-1.8-4.3-3.9-6.6-6.2-1.1-1.2-2.1-2.3-3-3.3L24.9 38c.9 1 1.9 2.1 3 3.3 2.4 2.5 4.8 4.7 7 6.6 4.8 4 7.4 5.2 7.7 5.3l1.5.6 5.2-4.5 8.1 5.2c-3.3 2.9-6.8 5.6-8.3 6-1.6-.1-12.8-3.2-25.4-15.9-10.7-10.9-12-20.4-12.1-22.7 1.9-3.6 4.7-6.4 6.6-8.2l5.2 9.1-5.3 4.7.7 1.8c.1.2.6 1.3 1.7 3l8.2-7 1.5-1.3L19.9 5.7l-2.4 1.7c-.3.2-7.3 5.1-11.1 12.7l-.3.5v.6c0 .5-.3 13 13.8 27.2C33 61.5 45.6 65.9 49.3 65.9c.3 0 .6 0 .8-.1 4.2-.8 11.5-7.7 13.7-9.8l2.4-2.4-17.3-11.1z""></path>
                                </svg>"))));
        }

        public static void WriteRowSkype(string className, string label, string phoneOrUsername, StringBuilder body)
        {
            if (string.IsNullOrEmpty(phoneOrUsername))
            {
                return;
            }
            string svg = ImageResources.GetSvgRaw(SvgNames.Skype, ImagePaletteType.Context);
            // The callto: scheme is used for both links. The action button shows the Skype SVG
            // taken from the resources.
            string onclick = $"callto:{phoneOrUsername}";
            body.Append(GetRow(GetRowLabel(label, className), GetRowValue(GetRowValueHref(onclick, phoneOrUsername), className, false), null, GetRowAction(GetRowActionButtonHref(onclick, svg))));
        }

        /// <summary>
        /// Writes nothing for a null sequence, an empty one (All returns true on empty), or one
        /// whose entries are all blank. In a mixed list, blank entries still get empty tag spans.
        /// </summary>
        public static void WriteRowTags(string className, string label, IEnumerable<string> ilist, StringBuilder body)
        {
            if (ilist == null)
            {
                return;
            }
            var list = ilist.ToList();
            if (list.All(string.IsNullOrWhiteSpace))
            {
                return;
            }

            StringBuilder tags = new StringBuilder();

            // Each tag is encoded here, which is why WriteRow below is called with htmlEncode off.
            // The extra " Tag" class is added next to className.
            list.ForEach(x => tags.AppendFormat("<span class=\"KeywordTag\">{0}</span>", x?.HtmlEncode()));

            WriteRow($"{className} Tag", label, tags.ToString(), body, false);
        }

        /// <summary>
        /// Inserts the image, title and subtitle raw into the dashboard header. The Connection
        /// overload encodes the name and type name before calling this.
        /// </summary>
        public static void WriteTitleSection(string title, string subTitle, string image, StringBuilder body)
        {
            body.AppendLine("<div class=\"dashboard-header\">");
            body.AppendFormat(
            @"  <div class=""image-container"">
                        {0}
	                </div>
	                <span class=""dashboard-header_title"">
		                <span class=""title-style"">{1}</span>
		                <small>{2}</small>
	                </span>", image, title, subTitle);
            body.AppendLine(@"
                </div>");
        }

        /// <summary>
        /// ClearText mode is treated as ad hoc when variables are applied. The filled copy at depth
        /// 0 feeds the top-level sections, while children are read from the original connection and
        /// filled one by one inside WriteSubConnectionSection.
        /// </summary>
        private static void GenerateHtmlConnection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            bool isAdHoc = parameters.Mode == HtmlExportMode.ClearText;
            var filledConnection = VariableManager.ApplyVariables(false, isAdHoc, connection, 0);
            WriteTitleSection(filledConnection, body, parameters);
            WriteGeneralSectionConnection(filledConnection, body);
            WriteConnectionSection(filledConnection, body, connectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(filledConnection, body);

            WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
        }

        /// <summary>
        /// Follows exactly the same steps as the connection path, including variable application at
        /// depth 0.
        /// </summary>
        private static void GenerateHtmlCredential(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            bool isAdHoc = parameters.Mode == HtmlExportMode.ClearText;
            var filledConnection = VariableManager.ApplyVariables(false, isAdHoc, connection, 0);
            WriteTitleSection(filledConnection, body, parameters);
            WriteGeneralSectionConnection(filledConnection, body);
            WriteConnectionSection(filledConnection, body, connectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(filledConnection, body);

            WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
        }

        /// <summary>
        /// Contacts skip variable application, so their fields are written as stored, and they use
        /// the contact-specific general section.
        /// </summary>
        private static void GenerateHtmlContact(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            bool isAdHoc = parameters.Mode == HtmlExportMode.ClearText;
            WriteTitleSection(connection, body, parameters);
            WriteGeneralSectionContact(connection, body);
            WriteConnectionSection(connection, body, connectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(connection, body);
            WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
        }

        /// <summary>
        /// Data entries skip variable application and render their details through data-entry
        /// descriptors instead of the connector section.
        /// </summary>
        private static void GenerateHtmlDataEntry(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            bool isAdHoc = parameters.Mode == HtmlExportMode.ClearText;
            WriteTitleSection(connection, body, parameters);
            WriteGeneralSectionDataEntry(connection, body);
            WriteDataEntrySection(connection, body, dataEntryConnectionTypeDescriptors, parameters);
            WriteAdditionalInfoSection(connection, body);
            WriteSubConnectionSection(connection, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptors, parameters, isAdHoc);
        }

        /// <summary>
        /// Goes only one level deep, because grandchildren are not visited. Each child is filled at
        /// depth 1, and the switch reads the unfilled child's type. Credential and unknown types
        /// fall to the connection layout.
        /// </summary>
        private static void WriteSubConnectionSection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters, bool isAddhoc)
        {
            foreach (Connection sub in connection.Children)
            {
                var filledSub = VariableManager.ApplyVariables(false, isAddhoc, sub, 1);
                WriteTitleSection(filledSub, body, parameters);

                switch (sub.ConnectionType)
                {
                    case ConnectionType.Connection:
                        WriteGeneralSectionConnection(filledSub, body);
                        WriteConnectionSection(filledSub, body, connectionTypeDescriptors, parameters);
                        break;

                    case ConnectionType.DataEntry:
                        WriteGeneralSectionDataEntry(filledSub, body);
                        WriteDataEntrySection(filledSub, body, dataEntryConnectionTypeDescriptors, parameters);
                        break;

                    case ConnectionType.Contact:
                        WriteGeneralSectionContact(filledSub, body);
                        WriteConnectionSection(filledSub, body, connectionTypeDescriptors, parameters);
                        break;

                    default:
                        WriteGeneralSectionConnection(filledSub, body);
                        WriteConnectionSection(filledSub, body, connectionTypeDescriptors, parameters);
                        break;
                }

                WriteAdditionalInfoSection(filledSub, body);
            }
        }

        /// <summary>
        /// Any failure while converting is logged at debug level and gives an empty string. The
        /// image tag then carries empty base64 data and the export continues.
        /// </summary>
        private static string GetImageToBase64(Daldevel.Drawing.Image image)
        {
            try
            {
                return ImageUtils.ImageToBase64((Core.Graphics.IImage)image, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Casts the large image's pixbuf form to the drawing Image type that GetImageToBase64
        /// expects.
        /// </summary>
        private static Daldevel.Drawing.Image GetLargeImage(Connection connection)
        {
            return (Daldevel.Drawing.Image)ImageManager.GetLargeImage(connection).ToPixbuf();
        }


        /// <summary>
        /// Unlike the general sections, this container is always opened and closed, even when both
        /// dates are missing.
        /// </summary>
        private static void WriteAdditionalInfoSection(Connection connection, StringBuilder body)
        {
            WriteItemContentStart("AdditionalInfo", body);
            // Modification date
            WriteRowDate("ModifiedOn", Daldevel.RemoteDesktopManager.Properties.UIResources.lblModifiedOn, connection.UpdateDateTime, body, true);
            // Creation date
            WriteRowDate("CreationDate", Daldevel.RemoteDesktopManager.Properties.UIResources.lblCreationDate, connection.CreationDateTime, body, true);
            WriteItemContentEnd(body);
        }

        /// <summary>
        /// Url mode writes a link row. Rtf mode converts the RTF to plain text first, and any other
        /// mode uses the plain description. An empty result writes no row.
        /// </summary>
        private static void WriteConnectionDescription(Connection connection, StringBuilder body)
        {
            switch (connection.DescriptionMode)
            {
                case DescriptionMode.Url:
                    WriteRowHref("Description", Daldevel.RemoteDesktopManager.Properties.UIResources.lblDescription, connection.DescriptionUrlFormatted, body);
                    break;

                default:
                    WriteRow("Description", Daldevel.RemoteDesktopManager.Properties.UIResources.lblDescription, connection.DescriptionMode == DescriptionMode.Rtf ? RtfHelper.ToText(connection.DescriptionRtf) : connection.Description, body);
                    break;
            }
        }

        /// <summary>
        /// Stops when no keyword is enabled, including when the list is empty. Otherwise only the
        /// values of enabled keywords are passed on as tags.
        /// </summary>
        private static void WriteConnectionKeywords(Connection connection, StringBuilder body)
        {
            var keywords = KeywordsManager.GetKeywords(connection.MetaInformation.Keywords, connection.ToSingleArray());
            if (keywords.All(keyword => keyword.Enabled == false))
            {
                return;
            }

            WriteRowTags("Tags", Daldevel.RemoteDesktopManager.Properties.UIResources.lblTags, keywords.Where(c => c.Enabled).Select(c => c.Value), body);
        }

        /// <summary>
        /// The connector is found by type and subtype, and when none matches the section is
        /// silently left out. The descriptor is recorded once in the shared list, then its own
        /// ExportToHtml output is appended with a line break.
        /// </summary>
        private static void WriteConnectionSection(Connection connection, StringBuilder body, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, HtmlExportParameters parameters)
        {
            var descriptor = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);
            if (descriptor == null)
            {
                return;
            }
            if (!connectionTypeDescriptors.Contains(descriptor))
            {
                connectionTypeDescriptors.Add(descriptor);
            }
            body.AppendLine(descriptor.ExportToHtml(connection, parameters));
        }

        /// <summary>
        /// Writes one block per data-entry connection type. The return inside the lambda only skips
        /// a type whose descriptor is missing, after logging it, and the other types are still
        /// written.
        /// </summary>
        private static void WriteDataEntrySection(Connection connection, StringBuilder body, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptors, HtmlExportParameters parameters)
        {
            connection.DataEntry.ConnectionTypes.ForEach(connectionType =>
            {
                var descriptor = DataEntryConnectionTypeManager.Find(connectionType.DataEntryConnectionType, connectionType.SubConnectionType);

                if (descriptor == null)
                {
                    LogManager.LogInfo($"No type descriptor for {connectionType.DataEntryConnectionType}-{connectionType.SubConnectionType}");
                    return;
                }
                if (!dataEntryConnectionTypeDescriptors.Contains(descriptor))
                {
                    dataEntryConnectionTypeDescriptors.Add(descriptor);
                }
                body.AppendLine(descriptor.ExportToHtml(connection, parameters));
            });
        }

        /// <summary>
        /// Wraps all entries in one body element and picks a layout by each entry's type. Unknown
        /// types use the connection layout.
        /// </summary>
        private static void WriteEntries(IEnumerable<Connection> connections, List<ConnectionConnectorDescriptor> connectionTypeDescriptors, List<DataEntryConnectionTypeDescriptor> dataEntryConnectionTypeDescriptor, StringBuilder body, HtmlExportParameters parameters)
        {
            body.AppendLine("<body>");
            connections.ForEach(c =>
            {
                switch (c.ConnectionType)
                {
                    case ConnectionType.Connection:
                        GenerateHtmlConnection(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                        break;
                    case ConnectionType.DataEntry:
                        GenerateHtmlDataEntry(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                        break;
                    case ConnectionType.Contact:
                        GenerateHtmlContact(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                        break;
                    case ConnectionType.Credential:
                        GenerateHtmlCredential(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                        break;
                    default:
                        GenerateHtmlConnection(c, body, connectionTypeDescriptors, dataEntryConnectionTypeDescriptor, parameters);
                        break;
                }
            });
            body.AppendLine("</body>");
        }

        /// <summary>
        /// Does nothing unless ShowState is set and a state record exists for this entry's ID. A
        /// null state array is treated as empty.
        /// </summary>
        private static void WriteWarningMessage(Connection connection, StringBuilder body, HtmlExportParameters parameters)
        {
            var info = (ConnectionStateManager.ConnectionStateInformations ?? Array.Empty<ConnectionStateInformation>()).FirstOrDefault(x => x.ConnectionID == connection.ID);

            if (parameters.ShowState && info != null)
            {
                switch (info.State)
                {
                    case ConnectionStateType.CheckOut:
                        // For a checked-out entry, the checkout record supplies the comment and
                        // the user ID, which is resolved to a user name for the banner.
                        var check = ConnectionManager.DataSource.State.GetCheckOut(connection.ID.ToString(), true);
                        if (check != null)
                        {
                            body.AppendLine(AppendWarningMessage(check.Comment, UserManager.GetUserNameByUserInfoID((check as ConnectionStateInformation).UserID), Daldevel.RemoteDesktopManager.Properties.UIResources.lblCheckedOut, "info"));
                        }
                        break;

                    case ConnectionStateType.Edit:
                        body.AppendLine(AppendWarningMessage(string.Empty, string.Empty, Daldevel.RemoteDesktopManager.Properties.UIResources.lblLockedEdit, "warn"));
                        break;
                }
            }
        }
        /// <summary>
        /// Returns an empty string when the message is empty. Otherwise the title attribute joins
        /// the encoded user and message, so "admin" and "x" give "admin | x", and stateColor
        /// becomes a CSS class.
        /// </summary>
        private static string AppendWarningMessage(string message, string user, string stateTitle, string stateColor)
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }

            return $@"	
            <div title=""{user?.HtmlEncode()}{$" | {message.HtmlEncode()}"}"" class=""ui-messages {stateColor}"">
                <span class=""icon-warning""></span>
                <span class=""ui-messages-detail"">{stateTitle}</span>
            </div>";
        }

        /// <summary>
        /// Rows are gathered in a scratch builder, so the General container is written only when at
        /// least one row was produced. The folder row is left out when GroupMain equals the entry
        /// name.
        /// </summary>
        private static void WriteGeneralSectionConnection(Connection connection, StringBuilder body)
        {
            StringBuilder section = new StringBuilder();

            if (connection.GroupMain != connection.Name)
            {
                WriteRow("Group", Daldevel.RemoteDesktopManager.Properties.UIResources.lblFolder, connection.GroupMain, section);
            }

            if (connection.IsExternalRepository)
            {
                WriteRow("Repository", Daldevel.RemoteDesktopManager.Properties.UIResources.lblVault, RepositoryManager.GetRepositoryName(connection.RepositoryID.ToGuid()), section);
            }
            WriteConnectionDescription(connection, section);
            WriteRowDate("Expiration", Daldevel.RemoteDesktopManager.Properties.UIResources.lblExpiration, connection.MetaInformation.Expiration, section, false);
            WriteConnectionKeywords(connection, section);

            if (string.IsNullOrEmpty(section.ToString()))
            {
                return;
            }

            WriteItemContentStart("General", body);
            body.Append(section);
            WriteItemContentEnd(body);
        }

        /// <summary>
        /// Contacts get the folder, description and tag rows only, without the vault or expiration
        /// rows of the connection layout.
        /// </summary>
        private static void WriteGeneralSectionContact(Connection connection, StringBuilder body)
        {
            StringBuilder section = new StringBuilder();

            if (connection.GroupMain != connection.Name)
            {
                WriteRow("Group", Daldevel.RemoteDesktopManager.Properties.UIResources.lblFolder, connection.GroupMain, section);
            }
            WriteConnectionDescription(connection, section);
            WriteConnectionKeywords(connection, section);


            if (string.IsNullOrEmpty(section.ToString()))
            {
                return;
            }

            WriteItemContentStart("General", body);
            body.Append(section);
            WriteItemContentEnd(body);
        }

        private static void WriteGeneralSectionDataEntry(Connection connection, StringBuilder body)
        {
            StringBuilder section = new StringBuilder();

            if (connection.GroupMain != connection.Name)
            {
                WriteRow("Folders", Daldevel.RemoteDesktopManager.Properties.UIResources.lblFolder, connection.GroupMain, section);
            }

            WriteConnectionDescription(connection, section);

            // The website link uses the first non-empty value among DownloadUrl, Url and UrlMain.
            // If only UrlMain is set, that is the one shown, and if none is set, WriteRowHref
            // writes nothing.
            string delegateLink = new[] { connection.DataEntry.DownloadUrl, connection.DataEntry.Url, connection.DataEntry.UrlMain }.FirstOrDefault(x => string.IsNullOrEmpty(x) == false);

            WriteRowHref("DescriptionUrl", Daldevel.RemoteDesktopManager.Properties.UIResources.lblWebsite, delegateLink, section);
            WriteRowDate("Expiration", Daldevel.RemoteDesktopManager.Properties.UIResources.lblExpiration, connection.MetaInformation.Expiration, section, false);
            WriteConnectionKeywords(connection, section);
            WriteRow("Employee", Daldevel.RemoteDesktopManager.Properties.UIResources.lblEmployee, connection.DataEntry.Employee, section);
            WriteRowHref("MachineName", Daldevel.RemoteDesktopManager.Properties.UIResources.lblHost, connection.DataEntry.Host, section);

            if (string.IsNullOrEmpty(section.ToString()))
            {
                return;
            }

            WriteItemContentStart("General", body);
            body.Append(section);
            WriteItemContentEnd(body);
        }

        /// <summary>
        /// Embeds the bitmap when the entry has a custom image or has no SvgName at all, so entries
        /// without an SVG name always go through the bitmap path.
        /// </summary>
        private static void WriteTitleSection(Connection connection, StringBuilder body, HtmlExportParameters parameters)
        {
            string iconRaw;

            if ((connection.HasImage && string.IsNullOrEmpty(connection.ImageMD5) == false) || string.IsNullOrEmpty(connection.SvgName))
            {
                iconRaw = $"<image src=\"data:image/png;base64,{GetImageToBase64(GetLargeImage(connection))}\" />";
            }
            else
            {
                var descriptor = ConnectionTypeManager.GetDescriptor(connection);
                iconRaw = ImageResources.GetSvgRaw(connection.SvgName, descriptor?.ImagePaletteType ?? ImagePaletteType.UseGivenPalette);
                if (string.IsNullOrEmpty(iconRaw))
                {
                    string colorCode = CustomImageManager.GetCustomImageColorHex(connection.ImageName);
                    iconRaw = ImageResources.GetCustomSvgRaw(connection.SvgName, colorCode);
                }
            }

            // The state banner, if any, is written before the header so it appears above the entry
            // title.
            WriteWarningMessage(connection, body, parameters);

            // The name and type name are encoded here because the string overload inserts them
            // raw.
            WriteTitleSection(connection.NameExpanded?.HtmlEncode(), ConnectionTypeManager.GetTypeName(connection)?.HtmlEncode(), iconRaw, body);
        }
    }
}
