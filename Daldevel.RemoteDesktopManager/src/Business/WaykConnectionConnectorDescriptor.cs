/*
 * Picks the Wayk connector, embedded or not, from the open mode and the entry's embedded setting.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class WaykConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool connectionEmbedded = false;

            // Only outside new-tab mode can the connection embed, and then only if the entry or
            // the mode requests it.
            if (openConnectionMode != OpenConnectionMode.NewTab)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    connectionEmbedded = true;
                }
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, connectionEmbedded);
        }
    }
}
