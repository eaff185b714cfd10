/*
 * Describes the deprecated credential data entry, which holds a user name, a domain and a password
 * and is exported as HTML, XML or CSV. The password is shown only when revealing is not disabled
 * globally and either the entry is not restricted to administrators or SecurityManager allows
 * revealing it for this connection. All three exports repeat that same check separately. The entry
 * is in the Personal category and reports SupportExternal as true.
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

	public class DataEntryCredentialConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
	{
		public DataEntryCredentialConnectionTypeDescriptor() : base(Resources.DataEntryConnectionType_Credential, DataEntryConnectionType.Credential, SvgNames.Account)
		{
			this.IsDeprecated = true;
		}

		public override DataEntryCategory Category => DataEntryCategory.Personal;
		public override Boolean SupportExternal => true;

		public override String ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			if (parameters == null)
				return string.Empty;

			StringBuilder html = new StringBuilder();

			HtmlExportService.WriteItemContentStart(this.HtmlStyleName, html);

			HtmlExportService.WriteRow("UserName", UIResources.lblUserName, connection.DataEntry.UserName, html);
			// The domain goes through the href row writer, while the user name is written as a
			// plain row.
			HtmlExportService.WriteRowHref("Domain", UIResources.lblDomain, connection.DataEntry.Domain, html);

			Boolean showPassword = SecurityManager.RevealPasswordDisabled == false && (connection.DataEntry.WebPasswordForAdministrator == false || SecurityManager.AllowRevealPassword(connection));
			// The password row is always written and receives the password in every case;
			// showPassword is the only input that reflects the reveal check.
			HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, connection.DataEntry.Password, parameters, html, showPassword);

			HtmlExportService.WriteItemContentEnd(html);
			return html.ToString();
		}

		public override String ExportToXml(Connection connection)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendLine("<Credential>");

			xml.AppendLine(ImportExportService.GetXmlNode("UserName", connection.DataEntry.UserName));
			xml.AppendLine(ImportExportService.GetXmlNode("Domain", connection.DataEntry.Domain));

			// When revealing is not allowed, the XML leaves out the Password element entirely.
			if (SecurityManager.RevealPasswordDisabled == false)
			{
				if (connection.DataEntry.WebPasswordForAdministrator == false || SecurityManager.AllowRevealPassword(connection))
					xml.AppendLine(ImportExportService.GetXmlNode("Password", connection.DataEntry.Password));
			}

			xml.AppendLine("</Credential>");
			return xml.ToString();
		}

		public override String[] GetCsvColumns(Connection connection)
		{
			return new String[] {"CredentialUserName", "CredentialDomain", "CredentialPassword"};
		}

		public override String[] GetCsvValues(Connection connection)
		{
			DataEntryConnection dataEntry = connection.DataEntry;

			// An empty default keeps three values lined up with the three CSV columns even when
			// the password is withheld.
			String password = String.Empty;

			if (SecurityManager.RevealPasswordDisabled == false)
			{
				if (connection.DataEntry.WebPasswordForAdministrator == false || SecurityManager.AllowRevealPassword(connection))
					password = dataEntry.Password;
			}

			return new String[] {dataEntry.UserName, dataEntry.Domain, password};
		}
	}
}
