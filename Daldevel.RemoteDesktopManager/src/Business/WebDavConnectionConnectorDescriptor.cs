/*
 * Picks the WebDAV connector, starting embedded or external based on the open mode and the entry.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebDavConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool startEmbedded = false;

            // New-tab mode always starts external; otherwise OpenEmbedded or Embedded mode makes
            // it start embedded.
            if (openConnectionMode != OpenConnectionMode.NewTab)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    startEmbedded = true;
                }
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, startEmbedded);
        }
    }
}
