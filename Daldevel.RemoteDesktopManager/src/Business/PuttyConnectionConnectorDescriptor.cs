/*
 * Chooses the PuTTY connector from the entry's sub-mode, passing the embedding choice and the
 * sub-mode to the connector factory.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class PuttyConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Embedding is requested only outside new-tab mode, and there only when the entry
            // opens embedded or the mode is Embedded.
            bool startEmbedded = false;

            if (openConnectionMode != OpenConnectionMode.NewTab)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    startEmbedded = true;
                }
            }


            // Sub-modes 0 and 3 always start embedded, while 1 and 2 follow startEmbedded; for
            // example, sub-mode 1 opened in a new tab starts external.
            if (connection.SubMode == 0)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, true, 0);
            }
            else if (connection.SubMode == 1)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, startEmbedded, 1);
            }
            else if (connection.SubMode == 2)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, startEmbedded, 2);
            }
            else if (connection.SubMode == 3)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, true, 3);
            }
            else
            {
                // Any other sub-mode uses the factory's default form: not embedded, with no
                // sub-mode argument.
                return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, false);
            }
        }
    }
}
