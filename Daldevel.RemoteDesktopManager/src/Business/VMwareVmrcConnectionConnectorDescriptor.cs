/*
 * Picks the VMRC connector, embedded or not, from the current open mode and the entry's setting.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class VMwareVmrcConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool startEmbedded = false;

            // New-tab mode always starts external; otherwise the entry's embedded setting or
            // Embedded mode starts it embedded.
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
