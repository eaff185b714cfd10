/*
 * Describes an email-account entry and renders its stored fields as HTML, XML and CSV. The
 * constructor hands the base class a display name, the entry-type value and an icon name, and
 * Category reports the entry as a component. The HTML export opens one content block for the
 * identity rows. When any POP3, IMAP or SMTP host name is set, it closes that block and opens a
 * second block holding a table with one row per configured protocol. The XML export always writes
 * all three protocol groups. GetCsvColumns and GetCsvValues return arrays whose entries line up by
 * position.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryEmailAccountConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryEmailAccountConnectionTypeDescriptor() : base(BusinessResources.DataEntryConnectionType_EmailAccount, DataEntryConnectionType.EmailAccount, Managers.SvgNames.Email)
        {

        }

        public override DataEntryCategory Category
        {
            get { return DataEntryCategory.Component; }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object produces an empty string and no markup. The password cells
            // below also need the parameters when they call GetProtectedBlock.
            if (parameters != null)
            {

                StringBuilder sbMain = new StringBuilder();

                HtmlExportService.WriteItemContentStart(HtmlStyleName, sbMain);

                // The value is handed to WriteRow as stored. Every table cell that holds a string
                // field is HTML-encoded explicitly further down.
                HtmlExportService.WriteRow("EmailYourName", UIResources.lblYourName, connection.DataEntry.EmailYourName, sbMain, true, false);

                HtmlExportService.WriteRow("Email", UIResources.lblEmail, connection.DataEntry.Email, sbMain, true, false);

                // A false S/MIME flag is passed as an empty string rather than a "no" label.
                HtmlExportService.WriteRow("EmailSMIME", UIResources.lblUseSMIME, connection.DataEntry.EmailSMIME ? UIResources.lblYes : string.Empty, sbMain, true, false);

                // The protocol table is built only when at least one host name is non-empty. For
                // example, if only the SMTP host is set, the table gets its header row and a
                // single SMTP row.
                if (!string.IsNullOrEmpty(connection.DataEntry.EmailPOP3HostName) || !string.IsNullOrEmpty(connection.DataEntry.EmailIMAPHostName) || !string.IsNullOrEmpty(connection.DataEntry.EmailSMTPHostName))
                {
                    // Closing the identity block here makes the protocol table a separate block.
                    // The single WriteItemContentEnd after this if-block then closes whichever
                    // block is still open, so both paths end with exactly one close per open.
                    HtmlExportService.WriteItemContentEnd(sbMain);

                    HtmlExportService.WriteItemContentStart("SmtpPopImap", sbMain);

                    sbMain.Append("<table class=\"data-section\">");

                    sbMain.Append("<thead><tr>");

                    // The first column has an empty header because each row puts its protocol
                    // label there.
                    sbMain.AppendFormat("<th>{0}</th>", string.Empty);

                    // The POP3 labels head the columns shared by all three protocol rows. The cell
                    // order in every row must match this header order: label, host, port, user
                    // name, password, SSL, authentication.
                    sbMain.AppendFormat("<th>{0}</th>", UIResources.lblPOP3HostName);

                    sbMain.AppendFormat("<th>{0}</th>", UIResources.lblPOP3Port);

                    sbMain.AppendFormat("<th>{0}</th>", UIResources.lblPOP3UserName);

                    sbMain.AppendFormat("<th>{0}</th>", UIResources.lblPOP3Password);

                    sbMain.AppendFormat("<th>{0}</th>", UIResources.lblUseSSL);

                    sbMain.AppendFormat("<th>{0}</th>", UIResources.lblPOP3Authentication);

                    sbMain.Append("</tr></thead>");

                    sbMain.Append("<tbody>");

                    // A protocol row is written only when that protocol's host name is non-empty.
                    // A port or password without a host never appears in the HTML.
                    if (!string.IsNullOrEmpty(connection.DataEntry.EmailPOP3HostName))
                    {
                        sbMain.Append("<tr>");

                        sbMain.AppendFormat("<td class=\"data-section--label\">{0}</td>", UIResources.gbPOP3);

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3HostName));

                        // The port is converted to text and then encoded like the string cells.
                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3Port.ToString()));

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3UserName));

                        // The password is HTML-encoded first and then wrapped by GetProtectedBlock
                        // with the export parameters, so the protection applies to the
                        // already-encoded text.
                        sbMain.AppendFormat("<td>{0}</td>", HtmlExportService.GetProtectedBlock(Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailPOP3Password), parameters));

                        // A false SSL flag leaves the cell empty.
                        sbMain.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailPOP3SSL ? UIResources.lblYes : string.Empty);

                        // The authentication value is formatted by AppendFormat through its
                        // ToString, without the HTML encoding applied to the string cells.
                        sbMain.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailPOP3Authentication);

                        sbMain.Append("</tr>");
                    }

                    if (!string.IsNullOrEmpty(connection.DataEntry.EmailIMAPHostName))
                    {

                        sbMain.Append("<tr>");

                        sbMain.AppendFormat("<td class=\"data-section--label\">{0}</td>", UIResources.gbIMAP);

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPHostName));

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPPort.ToString()));

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPUserName));

                        sbMain.AppendFormat("<td>{0}</td>", HtmlExportService.GetProtectedBlock(Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailIMAPPassword), parameters));

                        sbMain.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailIMAPSSL ? UIResources.lblYes : string.Empty);

                        sbMain.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailIMAPAuthentication);

                        sbMain.Append("</tr>");
                    }

                    if (!string.IsNullOrEmpty(connection.DataEntry.EmailSMTPHostName))
                    {

                        sbMain.Append("<tr>");

                        sbMain.AppendFormat("<td class=\"data-section--label\">{0}</td>", UIResources.gbSMTP);

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPHostName));

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPPort.ToString()));

                        sbMain.AppendFormat("<td>{0}</td>", Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPUserName));

                        sbMain.AppendFormat("<td>{0}</td>", HtmlExportService.GetProtectedBlock(Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.EmailSMTPPassword), parameters));

                        sbMain.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailSMTPSSL ? UIResources.lblYes : string.Empty);

                        sbMain.AppendFormat("<td>{0}</td>", connection.DataEntry.EmailSMTPAuthentication);

                        sbMain.Append("</tr>");
                    }

                    sbMain.Append("</tbody>");
                    sbMain.Append("</table>");

                }

                // Ends the identity block when no host name was set, or the protocol block
                // otherwise.
                HtmlExportService.WriteItemContentEnd(sbMain);

                return sbMain.ToString();

            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the HTML export, this takes no parameters, writes the password elements as stored
        /// and writes the POP3, IMAP and SMTP elements even when their host names are empty.
        /// Booleans come from ToString, so they appear as "True" or "False".
        /// </summary>
        public override string ExportToXml(Connection connection)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<EmailAccount>");
            sb.AppendLine(GetXmlNode("Name", connection.DataEntry.EmailYourName));
            sb.AppendLine(GetXmlNode("Email", connection.DataEntry.Email));
            // Every element value is produced by the inherited GetXmlNode with the element name
            // given here.
            sb.AppendLine(GetXmlNode("SMIME", connection.DataEntry.EmailSMIME.ToString()));

            sb.AppendLine("<POP3>");
            sb.AppendLine(GetXmlNode("HostName", connection.DataEntry.EmailPOP3HostName));
            sb.AppendLine(GetXmlNode("Port", connection.DataEntry.EmailPOP3Port.ToString()));
            sb.AppendLine(GetXmlNode("UserName", connection.DataEntry.EmailPOP3UserName));
            sb.AppendLine(GetXmlNode("Password", connection.DataEntry.EmailPOP3Password));
            sb.AppendLine(GetXmlNode("SSL", connection.DataEntry.EmailPOP3SSL.ToString()));
            sb.AppendLine(GetXmlNode("Authentication", connection.DataEntry.EmailPOP3Authentication.ToString()));
            sb.AppendLine("</POP3>");

            sb.AppendLine("<IMAP>");
            sb.AppendLine(GetXmlNode("HostName", connection.DataEntry.EmailIMAPHostName));
            sb.AppendLine(GetXmlNode("Port", connection.DataEntry.EmailIMAPPort.ToString()));
            sb.AppendLine(GetXmlNode("UserName", connection.DataEntry.EmailIMAPUserName));
            sb.AppendLine(GetXmlNode("Password", connection.DataEntry.EmailIMAPPassword));
            sb.AppendLine(GetXmlNode("SSL", connection.DataEntry.EmailIMAPSSL.ToString()));
            sb.AppendLine(GetXmlNode("Authentication", connection.DataEntry.EmailIMAPAuthentication.ToString()));
            sb.AppendLine("</IMAP>");

            sb.AppendLine("<SMTP>");
            sb.AppendLine(GetXmlNode("HostName", connection.DataEntry.EmailSMTPHostName));
            sb.AppendLine(GetXmlNode("Port", connection.DataEntry.EmailSMTPPort.ToString()));
            sb.AppendLine(GetXmlNode("RequiresAuthentication", connection.DataEntry.EmailSMTPRequiresAuthentication.ToString()));
            // When SMTP reuses the incoming settings, only this flag is written and the SMTP user
            // name, password, SSL and authentication elements are left out. Otherwise the flag
            // element is absent and those four are written.
            if (connection.DataEntry.EmailSMTPUseSamesAsIncoming)
            {
                sb.AppendLine(GetXmlNode("UseSamesAsIncoming", connection.DataEntry.EmailSMTPUseSamesAsIncoming.ToString()));
            }
            else
            {
                sb.AppendLine(GetXmlNode("UserName", connection.DataEntry.EmailSMTPUserName));
                sb.AppendLine(GetXmlNode("Password", connection.DataEntry.EmailSMTPPassword));
                // The SMTP SSL element is named "EmailSMTPSSL", while the POP3 and IMAP groups use
                // "SSL".
                sb.AppendLine(GetXmlNode("EmailSMTPSSL", connection.DataEntry.EmailSMTPSSL.ToString()));
                sb.AppendLine(GetXmlNode("Authentication", connection.DataEntry.EmailSMTPAuthentication.ToString()));
            }
            sb.AppendLine("</SMTP>");

            sb.AppendLine("</EmailAccount>");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a fixed list of 23 column names that does not depend on the connection. Each
        /// name's position must match the value at the same index in GetCsvValues.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
                       {
                           "EmailYourName",
                           "Email",
                           "EmailSMIME",

                           "EmailPOP3HostName",
                           "EmailPOP3Port",
                           "EmailPOP3UserName",
                           "EmailPOP3Password",
                           "EmailPOP3SSL",
                           "EmailPOP3Authentication",
                           "EmailIMAPHostName",
                           "EmailIMAPPort",
                           "EmailIMAPUserName",
                           "EmailIMAPPassword",
                           "EmailIMAPSSL",
                           "EmailIMAPAuthentication",
                           "EmailSMTPHostName",
                           "EmailSMTPPort",
                           "EmailSMTPRequiresAuthentication",
                           "EmailSMTPUseSamesAsIncoming",
                           "EmailSMTPUserName",
                           "EmailSMTPPassword",
                           "EmailSMTPSSL",
                           "EmailSMTPAuthentication"
                       };
        }

        /// <summary>
        /// Produces the 23 values in the same order as GetCsvColumns, so adding or moving a field
        /// means changing both arrays together. Unlike the XML export, the SMTP credentials are
        /// always included here whatever the use-same-as-incoming flag holds.
        /// </summary>
        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            return new[]
                       {
                           dataEntry.EmailYourName,
                           dataEntry.Email,
                           dataEntry.EmailSMIME.ToString(),

                           dataEntry.EmailPOP3HostName,
                           dataEntry.EmailPOP3Port.ToString(),
                           dataEntry.EmailPOP3UserName,
                           dataEntry.EmailPOP3Password,
                           dataEntry.EmailPOP3SSL.ToString(),
                           dataEntry.EmailPOP3Authentication.ToString(),
                           dataEntry.EmailIMAPHostName,
                           dataEntry.EmailIMAPPort.ToString(),
                           dataEntry.EmailIMAPUserName,
                           dataEntry.EmailIMAPPassword,
                           dataEntry.EmailIMAPSSL.ToString(),
                           dataEntry.EmailIMAPAuthentication.ToString(),
                           dataEntry.EmailSMTPHostName,
                           dataEntry.EmailSMTPPort.ToString(),
                           dataEntry.EmailSMTPRequiresAuthentication.ToString(),
                           dataEntry.EmailSMTPUseSamesAsIncoming.ToString(),
                           dataEntry.EmailSMTPUserName,
                           dataEntry.EmailSMTPPassword,
                           dataEntry.EmailSMTPSSL.ToString(),
                           dataEntry.EmailSMTPAuthentication.ToString(),
                       };
        }
    }
}
