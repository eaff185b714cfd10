/*
 * Describes the social security number wallet entry kind and registers one clipboard action for
 * it. The HTML, XML and CSV exports all read the same WalletSocialSecurityNumber field of
 * connection.DataEntry. HTML writes it as a password-style row, XML writes a SocialSecurityNumber
 * node wrapped in a Wallet element, and CSV writes a single column. The clipboard action copies
 * the number. Its enabled check first confirms that the entry is of this kind, then requires a
 * non-empty value.
 */
using System;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntrySocialSecurityNumberConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntrySocialSecurityNumberConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_SocialSecurityNumber, DataEntryConnectionType.SocialSecurityNumber, SvgNames.SocialNumber)
        {
            // Registering here, in the constructor, ties the copy action to every instance of this
            // descriptor; the action uses the social number icon and label.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butSocialSecurityNumber, SvgNames.SocialNumber, OnClipboardSocialSecurityNumberExecute, OnClipboardSocialSecurityNumberIsEnabled));
        }

        public override DataEntryCategory Category
        {
            get
            {
                return DataEntryCategory.Wallet;
            }
        }

        public override String[] Keywords
        {
            get
            {
                return new string[] { "SSN", "WALLET" };
            }
        }

        public override String ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                // With no parameters there is nothing to decide the output with, so an empty
                // string is returned instead of an item block.
                return String.Empty;
            }

            StringBuilder toReturn = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, toReturn);
            // The reveal and copy flags are passed as constant true values instead of being
            // computed from SecurityManager settings.
            HtmlExportService.WriteRowPassword("SocialSecurityNumber", UIResources.lblSocialSecurityNumber, connection.DataEntry.WalletSocialSecurityNumber, parameters, toReturn, true, true); //NeverDisableCopyPassword
            HtmlExportService.WriteItemContentEnd(toReturn);

            return toReturn.ToString();
        }

        public override String ExportToXml(Connection connection)
        {
            StringBuilder toReturn = new StringBuilder();

            toReturn.AppendLine("<Wallet>");
            // The Wallet wrapper is the same element the membership descriptor uses; only the
            // inner node name differs.
            toReturn.AppendLine(ExportXmlManager.GetXmlNode("SocialSecurityNumber", connection.DataEntry.WalletSocialSecurityNumber));
            toReturn.AppendLine("</Wallet>");

            return toReturn.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // The column list and the value list from GetCsvValues must stay the same length and
            // order.
            return new string[] { "WalletSocialSecurityNumber" };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection dataEntry = connection.DataEntry;

            return new string[] { dataEntry.WalletSocialSecurityNumber };
        }

        private bool OnClipboardSocialSecurityNumberExecute(object sender, Connection connection)
        {
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletSocialSecurityNumber);
        }

        private bool OnClipboardSocialSecurityNumberIsEnabled(object sender, Connection connection)
        {
            // A data entry can hold a value in this field without being of this kind, so the Find
            // check makes the action depend on the entry type as well as on the stored value.
            if (connection.DataEntry.Find(ConnectionType, SubType) == null)
            {
                return false;
            }

            return !String.IsNullOrEmpty(connection.DataEntry.WalletSocialSecurityNumber);
        }
    }
}
