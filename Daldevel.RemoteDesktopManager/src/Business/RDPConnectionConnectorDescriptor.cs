/*
 * Decides whether an RDP connection starts embedded, and adds a console row to the HTML export
 * when console mode is on.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RDPConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool startEmbedded = false;

            // An entry counts as file-based when either the RDP file name or the data file name is
            // set.
            var hasRdpFileName = !string.IsNullOrEmpty(connection.RDPFileName) || !string.IsNullOrEmpty(connection.DataFileName);

            // The checks run in order and later ones win: address type, Embedded mode without a
            // file, or the entry's own setting turn embedding on, then new-tab mode or a file
            // turns it off. Example: address type with an RDP file set ends as false.
            if (connection.RDP.RDPType == RDPType.ConnectionByAddress)
            {
                startEmbedded = true;
            }


            if (openConnectionMode == OpenConnectionMode.Embedded && hasRdpFileName == false)
            {
                startEmbedded = true;
            }


            if (connection.OpenEmbedded)
            {
                startEmbedded = true;
            }


            if (openConnectionMode == OpenConnectionMode.NewTab || hasRdpFileName)
            {
                startEmbedded = false;
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, startEmbedded);
        }

        protected override void ExportToHtmlCustom(Connection connection, HtmlExportParameters parameters, StringBuilder div)
        {
            // Nothing is written when console mode is off, so the row never reads "No".
            if (!connection.Console)
            {
                return;
            }

            HtmlExportService.WriteRow("console", UIResources.lblConsoleAdmin, BusinessManager.LocalizationService.GetYesNo(connection.Console), div);
        }
    }
}
