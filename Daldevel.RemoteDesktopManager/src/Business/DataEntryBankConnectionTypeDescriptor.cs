/*
 * Describes the bank-information data entry: its constructor registers one clipboard action that
 * copies the account number, and its overrides turn the entry's bank fields into HTML rows, an XML
 * <Bank> element and CSV columns and values. The clipboard action pairs an enabled check with an
 * execute handler. The execute handler goes through the base CopyToClipboardCustomData, which
 * copies the value, records the copy and shows a notification. The entry is listed under the
 * Personal category.
 */
using System;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Daldevel.RemoteDesktopManager.Business
{
	// Inside the namespace: the namespace Daldevel.Resources would otherwise hide this alias.
	using Resources = Daldevel.RemoteDesktopManager.Properties.BusinessResources;

	public class DataEntryBankConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
	{
		public DataEntryBankConnectionTypeDescriptor() : base(Resources.DataEntryConnectionType_BankInfo, DataEntryConnectionType.BankInfo, SvgNames.Bank)
		{
			// The button label given here becomes the action's Text, which
			// CopyToClipboardCustomData uses both for the usage record and in the notification
			// message.
			this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butBankAccountNumber, SvgNames.Bank, this.OnClipboardBankAccountNumberExecute, this.OnClipboadBankAccountNumberIsEnabled));
		}

		public override DataEntryCategory Category => DataEntryCategory.Personal;

		public override String ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			// With no parameters the result is empty, without even the item wrapper, because the
			// PIN row below needs them.
			if (parameters == null)
				return string.Empty;

			StringBuilder html = new StringBuilder();

			// Start and end must bracket every row; the wrapper is keyed by HtmlStyleName, so it
			// tracks both the type and the subtype.
			HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

			HtmlExportService.WriteRow("BankName", UIResources.lblBankName, connection.DataEntry.BankName, html);
			HtmlExportService.WriteRow("BankBranch", UIResources.lblBankBranch, connection.DataEntry.BankBranch, html);
			HtmlExportService.WriteRow("BankAccountType", UIResources.lblAccountType, connection.DataEntry.BankAccountType, html);
			HtmlExportService.WriteRow("BankAccountOwner", UIResources.lblAccountOwner, connection.DataEntry.BankAccountOwner, html);
			HtmlExportService.WriteRow("BankAccountNumber", UIResources.lblAccountNumber, connection.DataEntry.BankAccountNumber, html);
			HtmlExportService.WriteRow("BankRoutingNumber", UIResources.lblRoutingNumber, connection.DataEntry.BankRoutingNumber, html);
			// Only the PIN goes through the password writer, which receives the export parameters;
			// the other rows are plain, apart from the phone row, which has its own writer.
			HtmlExportService.WriteRowPassword("BankPin", UIResources.lblPIN, connection.DataEntry.BankPin, parameters, html);
			HtmlExportService.WriteRow("BankSWIFT", UIResources.lblSWIFT, connection.DataEntry.BankSWIFT, html);
			HtmlExportService.WriteRowPhone("BankPhone", UIResources.lblPhone, connection.DataEntry.BankPhone, html);
			HtmlExportService.WriteRow("BankAccountAddress", UIResources.lblAddress, connection.DataEntry.BankAccountAddress, html);
			HtmlExportService.WriteRow("BankContact", UIResources.lblContact, connection.DataEntry.BankContact, html);

			HtmlExportService.WriteItemContentEnd(html);
			return html.ToString();
		}

		public override String ExportToXml(Connection connection)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendLine("<Bank>");

			// GetXmlNode XML-escapes each value, so a name or address containing '<' or '&' still
			// yields a well-formed element.
			xml.AppendLine(GetXmlNode("BankName", connection.DataEntry.BankName));
			xml.AppendLine(GetXmlNode("BankAccountNumber", connection.DataEntry.BankAccountNumber));
			xml.AppendLine(GetXmlNode("BankPin", connection.DataEntry.BankPin));
			xml.AppendLine(GetXmlNode("BankPhone", connection.DataEntry.BankPhone));
			xml.AppendLine(GetXmlNode("BankAccountAddress", connection.DataEntry.BankAccountAddress));
			xml.AppendLine(GetXmlNode("BankContact", connection.DataEntry.BankContact));

			xml.AppendLine("</Bank>");
			return xml.ToString();
		}

		public override String[] GetCsvColumns(Connection connection)
		{
			// These six column names must stay in the same order as the six values in
			// GetCsvValues, because the two arrays are matched by index.
			return new String[] {"BankName", "BankAccountNumber", "BankPin", "BankPhone", "BankAccountAddress", "BankContact"};
		}

		public override String[] GetCsvValues(Connection connection)
		{
			DataEntryConnection dataEntry = connection.DataEntry;

			return new String[] {dataEntry.BankName, dataEntry.BankAccountNumber, dataEntry.BankPin, dataEntry.BankPhone, dataEntry.BankAccountAddress, dataEntry.BankContact};
		}

		private static String GetHtmlBlock(String className, String labelValue, String value)
		{
			return string.Format("<tr><td class=\"label {0}\">{1}</td><td class=\"value {0}\">{2}</td></tr>", className, labelValue, value);
		}

		private Boolean OnClipboadBankAccountNumberIsEnabled(Object sender, Connection connection)
		{
			// The action is disabled unless this entry actually holds a bank info of this type and
			// subtype, and then only while an account number is present.
			if (connection.DataEntry.Find(this.ConnectionType, this.SubType) == null)
				return false;

			return !string.IsNullOrEmpty(connection.DataEntry.BankAccountNumber);
		}

		private Boolean OnClipboardBankAccountNumberExecute(Object sender, Connection connection)
		{
			// Returns false without copying when the sender is not a ConnectionCustomAction.
			return CopyToClipboardCustomData(sender, connection, connection.DataEntry.BankAccountNumber);
		}
	}
}
