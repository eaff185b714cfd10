/*
 * Describes a safe-deposit entry, exports its five fields and offers a clipboard action for the
 * passcode. The constructor registers the action. Its enabled check requires the data entry to
 * match this descriptor's type and subtype and the passcode to be non-empty. In the HTML export
 * the box number and passcode are HTML-encoded and then wrapped by GetProtectedBlock, while the
 * XML and CSV exports write all five fields as stored. XML and CSV share one field order, which
 * differs from the HTML row order.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySafeDepositConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {

        public DataEntrySafeDepositConnectionTypeDescriptor() : base(BusinessResources.DataEntryConnectionType_SafetyDeposit, DataEntryConnectionType.SafetyDeposit, SvgNames.SafeDeposit)
        {
            ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butSafetyDepositPasscode, SvgNames.SafeDeposit, OnClipboardSafetyDepositPasscodeExecute, OnClipboadSafetyDepositIsEnabled));
        }

        public override DataEntryCategory Category
        {
            get { return DataEntryCategory.Component; }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // Unlike the other descriptors, this export does not return early for a null
            // parameters object. The parameters go straight to GetProtectedBlock.
            StringBuilder sbMain = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, sbMain);

            HtmlExportService.WriteRow("SafeDepositInstitution", UIResources.lblInstitution, connection.DataEntry.SafeDepositInstitution, sbMain, true, false);

            HtmlExportService.WriteRow("SafeDepositAddress", UIResources.lblAddress, connection.DataEntry.SafeDepositAddress, sbMain, true, true);
                
            HtmlExportService.WriteRow("SafeDepositCustomerServiceNumber", UIResources.lblCustomerServiceNumber, connection.DataEntry.SafeDepositCustomerServiceNumber, sbMain, true, false);

            // The box number and passcode are encoded and wrapped before reaching WriteRow. They
            // are passed with the first flag false, where the plain text rows pass true.
            HtmlExportService.WriteRow("SafeDepositBoxNumber", UIResources.lblBoxNumber, HtmlExportService.GetProtectedBlock(Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.SafeDepositBoxNumber), parameters), sbMain, false, false);

            HtmlExportService.WriteRow("SafeDepositPasscode", UIResources.lblPasscode, HtmlExportService.GetProtectedBlock(Daldevel.Utils.HtmlUtils.HtmlEncode(connection.DataEntry.SafeDepositPasscode), parameters), sbMain, false, false);

            HtmlExportService.WriteItemContentEnd(sbMain);

            return sbMain.ToString();
        }

        public override string ExportToXml(Connection connection)
        {

            var sbXml = new StringBuilder();

            sbXml.AppendLine("<SafeDeposit>");

            // Uses ExportXmlManager.GetXmlNode directly. In this order the box number comes before
            // the customer service number, unlike the HTML rows.
            sbXml.AppendLine(ExportXmlManager.GetXmlNode("SafeDepositInstitution", connection.DataEntry.SafeDepositInstitution));
            sbXml.AppendLine(ExportXmlManager.GetXmlNode("SafeDepositAddress", connection.DataEntry.SafeDepositAddress));
            sbXml.AppendLine(ExportXmlManager.GetXmlNode("SafeDepositBoxNumber", connection.DataEntry.SafeDepositBoxNumber));
            sbXml.AppendLine(ExportXmlManager.GetXmlNode("SafeDepositCustomerServiceNumber", connection.DataEntry.SafeDepositCustomerServiceNumber));
            sbXml.AppendLine(ExportXmlManager.GetXmlNode("SafeDepositPasscode", connection.DataEntry.SafeDepositPasscode));


            sbXml.AppendLine("</SafeDeposit>");

            return sbXml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // Five column names, in the same order as the XML elements and the values from
            // GetCsvValues.
            return new[] { "SafeDepositInstitution", "SafeDepositAddress", "SafeDepositBoxNumber", "SafeDepositCustomerServiceNumber", "SafeDepositPasscode" };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            return new[]
                       {
                           dataEntry.SafeDepositInstitution,
                           dataEntry.SafeDepositAddress,
                           dataEntry.SafeDepositBoxNumber,
                           dataEntry.SafeDepositCustomerServiceNumber,
                           dataEntry.SafeDepositPasscode
                       };
        }

        /// <summary>
        /// Builds one table row in which both the label cell and the value cell carry the given
        /// class name. The label and value are inserted as passed, with no encoding.
        /// </summary>
        private static string GetHtmlBlock(string className, string labelValue, string value)
        {
            return string.Format("<tr><td class=\"label {0}\">{1}</td><td class=\"value {0}\">{2}</td></tr>", className, labelValue, value);
        }

        /// <summary>
        /// Same row as GetHtmlBlock, but the value is wrapped in a pre element so its line breaks
        /// are kept.
        /// </summary>
        private static string GetHtmlBlockWithReturns(string className, string labelValue, string value)
        {
            return string.Format("<tr><td class=\"label {0}\">{1}</td><td class=\"value {0}\"><pre>{2}</pre></td></tr>", className, labelValue, value);
        }

        /// <summary>
        /// The action is disabled when the data entry finds nothing for this descriptor's type and
        /// subtype. Otherwise it is enabled only when a passcode is present.
        /// </summary>
        private bool OnClipboadSafetyDepositIsEnabled(object sender, Connection connection)
        {
            if (connection.DataEntry.Find(ConnectionType, base.SubType) == null)
            {
                return false;
            }

            return !string.IsNullOrEmpty(connection.DataEntry.SafeDepositPasscode);
        }

        private bool OnClipboardSafetyDepositPasscodeExecute(object sender, Connection connection)
        {
            // Passes the passcode to the shared base helper and returns that helper's result.
            return DataEntryConnectionTypeDescriptor.CopyToClipboardCustomData(sender, connection, connection.DataEntry.SafeDepositPasscode);
        }
    }
}
