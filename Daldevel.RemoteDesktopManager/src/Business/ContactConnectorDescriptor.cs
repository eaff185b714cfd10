/*
 * Renders a contact entry's MetaInformation as HTML sections. Identity, credential, gender and
 * job-title rows go into one builder. Address rows go into a second builder and phone, email, web
 * and Skype rows into a third. Each builder is then wrapped by HtmlExportService.WriteItemContent
 * into builderContent, in that fixed order, and only builderContent is returned. No section is
 * written when the export parameters are null.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactConnectorDescriptor : ConnectionConnectorDescriptor
    {
        /// <summary>
        /// A null parameters yields an empty string before anything is built. connection and its
        /// MetaInformation are dereferenced with no null check, so callers must supply both.
        /// </summary>
        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            // General
            HtmlExportService.WriteRow("Company", UIResources.lblCompany, connection.MetaInformation.Company, builder);
            HtmlExportService.WriteRow("FirstName", UIResources.lblFirstName, connection.MetaInformation.FirstName, builder);
            HtmlExportService.WriteRow("LastName", UIResources.lblLastName, connection.MetaInformation.LastName, builder);
            HtmlExportService.WriteRowDate("Expiration", UIResources.lblExpiration, connection.MetaInformation.Expiration, builder);

            HtmlExportService.WriteRow("UserName", UIResources.lblUserName, connection.MetaInformation.ContactUsername, builder);
            HtmlExportService.WriteRow("Domain", UIResources.lblDomain, connection.MetaInformation.ContactDomain, builder);
            // The final flag allows revealing the password only when revealing is not disabled
            // globally and SecurityManager permits it for this connection. If either check fails,
            // the row is written without that permission.
            HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, connection.MetaInformation.ContactPassword, parameters, builder, !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false));

            // An unset gender (Gender.None) produces no row at all. Any other value is shown as
            // its localized enum text.
            if (connection.MetaInformation.Gender != Gender.None)
            {
                HtmlExportService.WriteRow("Gender", UIResources.lblGender, LocalizationService.GetEnumText<Gender>(connection.MetaInformation.Gender), builder);
            }

            HtmlExportService.WriteRow("JobTitle", UIResources.lblJobTitle, connection.MetaInformation.Title, builder);

            var builderContent = new StringBuilder();

            // The first section uses this descriptor's HtmlStyleName. The order of the three
            // WriteItemContent calls sets the order of the sections in the exported HTML, so
            // reordering them reorders the output.
            HtmlExportService.WriteItemContent(builder, HtmlStyleName, builderContent);

            var builderAddress = new StringBuilder();

            HtmlExportService.WriteRow("Address", UIResources.lblAddress, connection.MetaInformation.Address, builderAddress);
            HtmlExportService.WriteRow("City", UIResources.lblCity, connection.MetaInformation.City, builderAddress);
            HtmlExportService.WriteRow("State", UIResources.lblState, connection.MetaInformation.State, builderAddress);
            HtmlExportService.WriteRow("ZipCode", UIResources.lblZipCode, connection.MetaInformation.ZipCode, builderAddress);
            HtmlExportService.WriteRow("Country", UIResources.lblCountry, connection.MetaInformation.Country, builderAddress);

            HtmlExportService.WriteItemContent(builderAddress, "General", builderContent);

            var builderPhone = new StringBuilder();
            
            // Email and website go through WriteRowHref with an empty extra argument and the
            // MenuTitleText palette. Phone, work phone and cell use WriteRowPhone, Skype has its
            // own writer, and fax is a plain row.
            HtmlExportService.WriteRowHref("Email", UIResources.lblEmail, connection.MetaInformation.Email, builderPhone, "", ImagePaletteType.MenuTitleText);
            HtmlExportService.WriteRowPhone("Phone", UIResources.lblPhone, connection.MetaInformation.Phone, builderPhone);
            HtmlExportService.WriteRowPhone("WorkPhone", UIResources.lblWorkPhone, connection.MetaInformation.WorkPhone, builderPhone);
            HtmlExportService.WriteRowPhone("CelPhone", UIResources.lblCell, connection.MetaInformation.Cell, builderPhone);
            HtmlExportService.WriteRow("Fax", UIResources.lblFax, connection.MetaInformation.Fax, builderPhone);
            HtmlExportService.WriteRowSkype("Skype", UIResources.lblSkype, connection.MetaInformation.Skype, builderPhone);
            HtmlExportService.WriteRowHref("WebSite", UIResources.lblWebsite, connection.MetaInformation.Website, builderPhone, "", ImagePaletteType.MenuTitleText);

            HtmlExportService.WriteItemContent(builderPhone, "Phone", builderContent);

            // Only builderContent is returned; the three intermediate builders reach the output
            // solely through WriteItemContent.
            return builderContent.ToString();
        }
    }
}
