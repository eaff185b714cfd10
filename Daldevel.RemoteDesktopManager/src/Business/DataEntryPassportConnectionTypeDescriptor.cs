/*
 * Describes a passport entry, exports its fields and offers a clipboard action for the passport
 * number. The constructor registers that action with an execute callback and an enabled check. The
 * check enables the action only when the connection's data entry finds a match for this
 * descriptor's type and subtype and the number is non-empty. The HTML, XML and CSV exports all
 * write the same seven fields in the same order. Gender is written as localized enum text and the
 * country as a name looked up from its code.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryPassportConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {

        public DataEntryPassportConnectionTypeDescriptor() : base(BusinessResources.DataEntryConnectionType_Passport, DataEntryConnectionType.Passport, SvgNames.Passport)
        {
            // The action pairs a label and an icon with the callback that copies the number and
            // the callback that decides whether the action is enabled.
            ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butPassportNumber, SvgNames.Passport, OnClipboardPassportNumberExecute, OnClipboadPassportIsEnabled));
        }

        public override DataEntryCategory Category
        {
            get { return DataEntryCategory.Component; }
        }

        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // A null parameters object skips every row and returns an empty string.
            if (parameters != null)
            {

                StringBuilder sbMain = new StringBuilder();

                HtmlExportService.WriteItemContentStart(HtmlStyleName, sbMain);

                HtmlExportService.WriteRow("PassportLastName", UIResources.lblLastName, connection.DataEntry.PassportLastName, sbMain, true, false);

                HtmlExportService.WriteRow("PassportFirstName", UIResources.lblFirstName, connection.DataEntry.PassportFirstName, sbMain, true, false);

                HtmlExportService.WriteRow("PassportMiddleName", UIResources.lblMiddleName, connection.DataEntry.PassportMiddleName, sbMain, true, false);

                // Gender is written as its localized text, so the exported value follows the UI
                // language rather than the stored enum value.
                HtmlExportService.WriteRow("PassportGender", UIResources.lblGender, LocalizationService.GetEnumText(connection.DataEntry.PassportGender), sbMain, true, false);

                // The number is the only field here written through WriteRowPassword, and the only
                // row that receives the export parameters.
                HtmlExportService.WriteRowPassword("PassportNumber", UIResources.lblPassportNumber, connection.DataEntry.PassportNumber, parameters, sbMain, true, true, false);

                HtmlExportService.WriteRowDate("PassportExpirationDate", UIResources.lblExpiration, connection.DataEntry.PassportExpiration, sbMain, false);

                // The stored country code is written as the name CountryService returns for it.
                HtmlExportService.WriteRow("PassportCountry", UIResources.lblCountryOfIssue, CountryService.GetCountryName(connection.DataEntry.PassportCountryCode), sbMain, true, false);
                

                HtmlExportService.WriteItemContentEnd(sbMain);

                return sbMain.ToString();
            }
            return string.Empty;
        }

        public override string ExportToXml(Connection connection)
        {
            var sbXml = new StringBuilder();

            sbXml.AppendLine("<Passport>");

            sbXml.AppendLine(GetXmlNode("PassportLastName", connection.DataEntry.PassportLastName));
            sbXml.AppendLine(GetXmlNode("PassportFirstName", connection.DataEntry.PassportFirstName));
            sbXml.AppendLine(GetXmlNode("PassportMiddleName", connection.DataEntry.PassportMiddleName));
            sbXml.AppendLine(GetXmlNode("PassportGender", LocalizationService.GetEnumText(connection.DataEntry.PassportGender)));
            // The XML holds the passport number exactly as stored, with no protection applied.
            sbXml.AppendLine(GetXmlNode("PassportNumber", connection.DataEntry.PassportNumber));
            // ToShortDateString uses the current culture, so the same date can be exported in
            // different formats on different machines.
            sbXml.AppendLine(GetXmlNode("PassportExpirationDate", connection.DataEntry.PassportExpiration.ToShortDateString()));
            sbXml.AppendLine(GetXmlNode("PassportCountry", CountryService.GetCountryName(connection.DataEntry.PassportCountryCode)));

            sbXml.AppendLine("</Passport>");
            
            return sbXml.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            return new[]
                       {
                           "PassportLastName",
                           "PassportFirstName",
                           "PassportMiddleName",
                           "PassportGender",
                           "PassportNumber",
                           "PassportExpirationDate",
                           "PassportCountry"
                       };
        }

        /// <summary>
        /// Seven values, in the same order as the seven names from GetCsvColumns. Gender and
        /// country go through the same conversions as in the HTML and XML exports.
        /// </summary>
        public override string[] GetCsvValues(Connection connection)
        {
            var dataEntry = connection.DataEntry;
            return new[]
                       {
                           dataEntry.PassportLastName,
                           dataEntry.PassportFirstName,
                           dataEntry.PassportMiddleName,
                           LocalizationService.GetEnumText(connection.DataEntry.PassportGender),
                           dataEntry.PassportNumber,
                           dataEntry.PassportExpiration.ToShortDateString(),
                           CountryService.GetCountryName(connection.DataEntry.PassportCountryCode)
                       };
        }

        /// <summary>
        /// The action is disabled when the data entry finds nothing for this descriptor's type and
        /// subtype. Otherwise it is enabled only when a passport number is present.
        /// </summary>
        private bool OnClipboadPassportIsEnabled(object sender, Connection connection)
        {
            if (connection.DataEntry.Find(ConnectionType, base.SubType) == null)
            {
                return false;
            }

            return !string.IsNullOrEmpty(connection.DataEntry.PassportNumber);
        }

        private bool OnClipboardPassportNumberExecute(object sender, Connection connection)
        {
            // Passes the number to the shared base helper and returns that helper's result.
            return DataEntryConnectionTypeDescriptor.CopyToClipboardCustomData(sender, connection, connection.DataEntry.PassportNumber);
        }
    }
}
