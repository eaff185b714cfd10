/*
 * Describes the membership wallet entry kind. The base constructor registers its display name, the
 * DataEntryConnectionType.Loyalty kind and its icon, and the constructor adds one clipboard
 * action. Every export override reads the single WalletMembership value from connection.DataEntry.
 * HTML writes it as a password-style row, XML writes a Membership node inside a Wallet element,
 * and CSV writes one column. The clipboard action copies that value, and it is enabled only when
 * the entry matches this descriptor and the value is non-empty.
 */
using System;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryMembershipConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryMembershipConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryConnectionType_Membership, DataEntryConnectionType.Loyalty, SvgNames.Membership)
        {
            // The action pairs an execute delegate with an is-enabled delegate, so the menu item
            // can be disabled when there is nothing to copy.
            this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.butMembership, SvgNames.Membership, OnClipboardMembershipExecute, OnClipboardMembershipIsEnabled));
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
                return new string[] { "CLUB", "WALLET" };
            }
        }

        public override String ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                // A null parameter set yields an empty fragment rather than a half-written item
                // block.
                return String.Empty;
            }

            StringBuilder toReturn = new StringBuilder();

            HtmlExportService.WriteItemContentStart(HtmlStyleName, toReturn);
            // Both trailing flags are fixed to true, so, unlike the web descriptor, no
            // SecurityManager check decides whether the number is written.
            HtmlExportService.WriteRowPassword("Membership", UIResources.lblMembershipNumber, connection.DataEntry.WalletMembership, parameters, toReturn, true, true); //NeverDisableCopyPassword
            HtmlExportService.WriteItemContentEnd(toReturn);

            return toReturn.ToString();
        }

        public override String ExportToXml(Connection connection)
        {
            StringBuilder toReturn = new StringBuilder();

            toReturn.AppendLine("<Wallet>");
            toReturn.AppendLine(ExportXmlManager.GetXmlNode("Membership", connection.DataEntry.WalletMembership));
            toReturn.AppendLine("</Wallet>");

            return toReturn.ToString();
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // One column name, matched position for position by the one value that GetCsvValues
            // returns.
            return new string[] { "WalletMembership" };
        }

        public override string[] GetCsvValues(Connection connection)
        {
            DataEntryConnection dataEntry = connection.DataEntry;

            return new string[] { dataEntry.WalletMembership };
        }

        private bool OnClipboardMembershipExecute(object sender, Connection connection)
        {
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.WalletMembership);
        }

        private bool OnClipboardMembershipIsEnabled(object sender, Connection connection)
        {
            // Find with this descriptor's ConnectionType and SubType checks that the entry really
            // is of this kind. If it is not, the action stays disabled even when a membership
            // value is stored.
            if (connection.DataEntry.Find(ConnectionType, SubType) == null)
            {
                return false;
            }

            return !String.IsNullOrEmpty(connection.DataEntry.WalletMembership);
        }
    }
}
