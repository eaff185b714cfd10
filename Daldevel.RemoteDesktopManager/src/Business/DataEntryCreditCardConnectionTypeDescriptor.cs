/*
 * Describes credit card data entries for export and the clipboard, reading every value from
 * connection.DataEntry. The constructor registers one clipboard action, and both of its handlers
 * are instance methods, so they check the entry against this descriptor's own type and subtype.
 * The HTML export builds two date strings first and then chooses between masked and plain rows
 * based on the entry's hide-sensitive flag. XML and CSV share a narrower field list and join the
 * expiration month and year the same way. The CSV column and value arrays are built in separate
 * methods but are read side by side.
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

	/// <summary>
	/// Descriptor for credit card entries; adds a clipboard action for the card number.
	/// </summary>
	public class DataEntryCreditCardConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
	{
		/// <summary>
		/// The CreditCard icon name is passed to the base class and reused for the clipboard
		/// action, whose icon CopyToClipboardCustomData shows in the status notification.
		/// </summary>
		public DataEntryCreditCardConnectionTypeDescriptor() : base(Resources.DataEntryConnectionType_CreditCard, DataEntryConnectionType.CreditCard, SvgNames.CreditCard)
		{
			// Actions must be added here, because ClipboardCustomActions hands callers a copy of
			// this list.
			this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butCreditCardNumber, SvgNames.CreditCard, this.OnClipboardCreditCardExecute, this.OnClipboadCreditCardIsEnabled));
			this.IsGeneral = true;
		}

		public override String ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			// A null parameters object returns an empty string instead of the empty item wrapper
			// the base class would write; every WriteRowPassword call below needs parameters.
			if (parameters == null)
				return string.Empty;

			StringBuilder html = new StringBuilder();

			HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

			// Rows appear in the output in call order, so owner and type always come first.
			HtmlExportService.WriteRow("CreditCardOwner", UIResources.lblCardOwner, connection.DataEntry.CreditCardOwner, html);
			HtmlExportService.WriteRow("CreditCardType", UIResources.lblCardType, connection.DataEntry.CreditCardType, html);

			// Dates are formatted month-year, e.g. "07-2026"; built only when the year is present,
			// otherwise the row value is empty even if a month is stored.
			String dateFrom = String.Empty;
			if (!String.IsNullOrEmpty(connection.DataEntry.CreditCardValidFromYear))
			{
				// A stored year with no month gives "-2026", because only the year is checked.
				dateFrom = string.Format("{0}-{1}", connection.DataEntry.CreditCardValidFromMonth, connection.DataEntry.CreditCardValidFromYear);
			}

			String dateTo = String.Empty;
			if (!String.IsNullOrEmpty(connection.DataEntry.CreditCardExpirationYear))
			{
				dateTo = string.Format("{0}-{1}", connection.DataEntry.CreditCardExpirationMonth, connection.DataEntry.CreditCardExpirationYear);
			}

			// With hide-sensitive set, every card secret including the dates goes through the
			// password writer; owner, type, bank and phones are always written plainly.
			if (connection.DataEntry.CreditCardHideSensitive == true)
			{
				// The masked rows receive parameters, so the export settings decide how each value
				// is protected; an empty date string is still written as a row.
				HtmlExportService.WriteRowPassword("CreditCardNumber", UIResources.lblCardNumber, connection.DataEntry.CreditCardNumber, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardValidFrom", UIResources.lblValidFrom, dateFrom, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardExpiration", UIResources.lblExpiration, dateTo, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardSecurity", UIResources.lblValidationCVC, connection.DataEntry.CreditCardSecurity, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardPIN", UIResources.lblPIN, connection.DataEntry.CreditCardPin, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardPassword", UIResources.lblPassword, connection.DataEntry.CreditCardPassword, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardVerifiedBy", UIResources.lblVerifiedBy, connection.DataEntry.CreditCardVerifiedBy, parameters, html);
				HtmlExportService.WriteRowPassword("CreditCardSecureCode", UIResources.lblSecureCode, connection.DataEntry.CreditCardSecureCode, parameters, html);
			}
			else
			{
				// This branch writes the same eight rows in the same order as the masked branch,
				// so the row layout does not depend on the flag.
				HtmlExportService.WriteRow("CreditCardNumber", UIResources.lblCardNumber, connection.DataEntry.CreditCardNumber, html);
				HtmlExportService.WriteRow("CreditCardValidFrom", UIResources.lblValidFrom, dateFrom, html);
				HtmlExportService.WriteRow("CreditCardExpiration", UIResources.lblExpiration, dateTo, html);
				HtmlExportService.WriteRow("CreditCardSecurity", UIResources.lblValidationCVC, connection.DataEntry.CreditCardSecurity, html);
				HtmlExportService.WriteRow("CreditCardPIN", UIResources.lblPIN, connection.DataEntry.CreditCardPin, html);
				HtmlExportService.WriteRow("CreditCardPassword", UIResources.lblPassword, connection.DataEntry.CreditCardPassword, html);
				HtmlExportService.WriteRow("CreditCardVerifiedBy", UIResources.lblVerifiedBy, connection.DataEntry.CreditCardVerifiedBy, html);
				HtmlExportService.WriteRow("CreditCardSecureCode", UIResources.lblSecureCode, connection.DataEntry.CreditCardSecureCode, html);
			}

			// The issuing bank and both phone rows come after the sensitive block in either
			// branch; the phones use the phone-specific writer.
			HtmlExportService.WriteRow("CreditCardIssuingBank", UIResources.lblIssuingBank, connection.DataEntry.CreditCardIssuingBank, html);
			HtmlExportService.WriteRowPhone("CreditCardCustomerServicePhone", UIResources.lblCustomerServicePhone, connection.DataEntry.CreditCardCustomerServicePhone, html);
			HtmlExportService.WriteRowPhone("CreditCardInternationalServicePhone", UIResources.lblInternationalServicePhone, connection.DataEntry.CreditCardInternationalServicePhone, html);

			HtmlExportService.WriteItemContentEnd(html);
			return html.ToString();
		}

		public override String ExportToXml(Connection connection)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendLine("<CreditCard>");

			// XML carries only seven fields; the valid-from date, verified-by, secure code,
			// issuing bank and both phones appear only in the HTML view.
			xml.AppendLine(GetXmlNode("CreditCardOwner", connection.DataEntry.CreditCardOwner));
			xml.AppendLine(GetXmlNode("CreditCardType", connection.DataEntry.CreditCardType));
			xml.AppendLine(GetXmlNode("CreditCardNumber", connection.DataEntry.CreditCardNumber));
			// Unlike the HTML export, the expiration is always combined, so a card with no month
			// or year exports "-".
			xml.AppendLine(GetXmlNode("CreditCardExpiration", connection.DataEntry.CreditCardExpirationMonth + "-" + connection.DataEntry.CreditCardExpirationYear));
			xml.AppendLine(GetXmlNode("CreditCardSecurity", connection.DataEntry.CreditCardSecurity));
			// XML and CSV write the security code, PIN and password in clear regardless of the
			// hide-sensitive flag.
			xml.AppendLine(GetXmlNode("CreditCardPIN", connection.DataEntry.CreditCardPin));
			xml.AppendLine(GetXmlNode("CreditCardPassword", connection.DataEntry.CreditCardPassword));

			xml.AppendLine("</CreditCard>");
			return xml.ToString();
		}

		public override String[] GetCsvColumns(Connection connection)
		{
			// Column order must match GetCsvValues position by position.
			return new String[] { "CreditCardOwner", "CreditCardType", "CreditCardNumber", "CreditCardExpiration", "CreditCardSecurity", "CreditCardPIN", "CreditCardPassword" };

		}

		public override String[] GetCsvValues(Connection connection)
		{
			DataEntryConnection dataEntry = connection.DataEntry;

			// Expiration is joined as in the XML export; C# string concatenation treats null as
			// empty, so a missing month and year gives "-".
			return new String[] { dataEntry.CreditCardOwner, dataEntry.CreditCardType, dataEntry.CreditCardNumber, dataEntry.CreditCardExpirationMonth + "-" + dataEntry.CreditCardExpirationYear, dataEntry.CreditCardSecurity, dataEntry.CreditCardPin, dataEntry.CreditCardPassword};
		}

		/// <summary>
		/// Enabled only when the entry holds this type and subtype and has a non-empty card number.
		/// </summary>
		private Boolean OnClipboadCreditCardIsEnabled(Object sender, Connection connection)
		{
			// Find matches both type and subtype, so the card number is read only for an entry
			// that actually holds this credit card data.
			if (connection.DataEntry.Find(this.ConnectionType, this.SubType) == null)
				return false;

			return !String.IsNullOrEmpty(connection.DataEntry.CreditCardNumber);
		}

		private Boolean OnClipboardCreditCardExecute(Object sender, Connection connection)
		{
			// The card number is copied exactly as stored; CopyToClipboardCustomData copies
			// nothing and returns false unless the sender is the registered
			// ConnectionCustomAction.
			return CopyToClipboardCustomData(sender, connection, connection.DataEntry.CreditCardNumber);
		}
	}
}
