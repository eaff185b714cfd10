/*
 * Exports a port-forward entry as two HTML sections: one with the host row, then one holding a
 * table of the configured forwards. Its connector is always requested as embedded, whatever the
 * open mode.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Core;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager;
using System.Text;
using Daldevel.Utils;
using System.Linq;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativePortForwardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            if (parameters == null)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            HtmlExportService.WriteItemContentStart(HtmlStyleName, builder);
            HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), builder);
            HtmlExportService.WriteItemContentEnd(builder);
            // The host section is closed before the table section opens, so each sits in its own
            // HtmlStyleName block.
            HtmlExportService.WriteItemContentStart(HtmlStyleName, builder);

            // One row per entry in connection.Terminal.PortForwards, which is used with no null
            // check. Every cell is HTML-encoded. For example, a local forward localhost 8080 to db
            // 5432 gives "localhost:8080" and "db:5432", while a Dynamic forward leaves the
            // destination cell empty because it has no fixed target.
            builder.Append(
                HtmlExportService.GetRowTable
                (
                    new[] { UIResources.gbMode, UIResources.gbSource, UIResources.gbDestination },
                    connection.Terminal.PortForwards
                        .Select(portforward => new[] 
                        { 
                            HtmlUtils.HtmlEncode(LocalizationService.GetEnumText<Daldevel.RemoteDesktopManager.PortForwardMode>(portforward.Mode)),
                            HtmlUtils.HtmlEncode(string.Format("{0}:{1}", portforward.Source, portforward.SourcePort)),
                            HtmlUtils.HtmlEncode(portforward.Mode == PortForwardMode.Dynamic ? string.Empty : string.Format("{0}:{1}", portforward.Destination, portforward.DestinationPort))
                        })
                        .ToArray()
                )
            );

            HtmlExportService.WriteItemContentEnd(builder);
            return builder.ToString();
        }

        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode openConnectionMode)
        {
            // The embedded flag is fixed at true, so openConnectionMode and the entry's
            // OpenEmbedded setting have no effect here.
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
        }
    }
}
