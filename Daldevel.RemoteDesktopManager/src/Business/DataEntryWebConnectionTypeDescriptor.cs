/*
 * Describes the web credential entry kind and exports its user name, domain and password to HTML,
 * XML and CSV. Each export applies the same reveal rule to the password. The password is included
 * only when revealing is not globally disabled and either the entry is not marked
 * administrator-only or SecurityManager.AllowRevealPassword grants it. HTML reads the credentials
 * through GetCredentialInfo, while XML and CSV read the raw DataEntry fields.
 */
using System;
using System.Text;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryWebConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryWebConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Web, DataEntryConnectionType.Web, SvgNames.Web)
        {
            // Marks this kind as general, unlike the wallet descriptors, which leave the flag
            // unset.
            this.IsGeneral = true;
        }

        public override bool SupportExternal
        {
            get { return true; }
        }

        public override String ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                return String.Empty;
            }

            StringBuilder toReturn = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, toReturn);

            // The export mode and the raw web fields go to GetCredentialInfo, and the rows below
            // print what it returns, not the raw fields.
            var info = GetCredentialInfo(connection, parameters.Mode, connection.DataEntry.WebUserName, connection.DataEntry.WebDomain, connection.DataEntry.WebPassword, DataEntryConnectionType.Web);

            HtmlExportService.WriteRow("UserName", UIResources.lblUserName, info.UserName, toReturn);
            // The domain is written through the href writer, as a link row rather than plain text.
            HtmlExportService.WriteRowHref("Domain", UIResources.lblDomain, info.Domain, toReturn);

            // Example: with revealing enabled and WebPasswordForAdministrator false, the result is
            // true without calling AllowRevealPassword. When that flag is true,
            // AllowRevealPassword(connection, false) decides.
            var revealPassword = !SecurityManager.RevealPasswordDisabled && (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false));

            HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, info.Password, parameters, toReturn, revealPassword);
            // The equivalent URL list is flattened into one description row by a static
            // DataEntryConnection helper.
            HtmlExportService.WriteRowDescription("EquivalentUrls", UIResources.lblEquivalentURLs, DataEntryConnection.GetEquivalentUrlDescription(connection.DataEntry.EquivalentUrlItems), toReturn, true);
            HtmlExportService.WriteItemContentEnd(toReturn);

            return toReturn.ToString();
        }

        public override String ExportToXml(Connection connection)
        {
            StringBuilder toReturn = new StringBuilder();

            toReturn.AppendLine("<Web>");
            toReturn.AppendLine(ImportExportService.GetXmlNode("UserName", connection.DataEntry.WebUserName));

            // An empty domain is left out of the XML rather than written as an empty node; the
            // user name node is written either way.
            if (!String.IsNullOrEmpty(connection.DataEntry.WebDomain))
            {
                toReturn.AppendLine(ImportExportService.GetXmlNode("Domain", connection.DataEntry.WebDomain));
            }

            // When the rule fails, the Password node is omitted entirely, not written with an
            // empty value.
            if (!SecurityManager.RevealPasswordDisabled)
            {
                if (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false))
                {
                    toReturn.AppendLine(ImportExportService.GetXmlNode("Password", connection.DataEntry.WebPassword));
                }
            }

            toReturn.AppendLine("</Web>");

            return toReturn.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new string[] { "WebUserName", "WebDomain", "WebPassword" };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection dataEntry = connection.DataEntry;

            // Starts empty, so the row keeps three values aligned with the three names from
            // GetCsvColumns even when the password is withheld.
            String password = string.Empty;
            if (!SecurityManager.RevealPasswordDisabled)
            {
                if (!connection.DataEntry.WebPasswordForAdministrator || SecurityManager.AllowRevealPassword(connection, false))
                {
                    password = dataEntry.WebPassword;
                }
            }

            return new string[] { dataEntry.WebUserName, dataEntry.WebDomain, password };
        }
    }
}
