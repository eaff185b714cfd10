/*
 * Always requests an embedded connector from the factory, ignoring the open mode and the entry's
 * OpenEmbedded setting.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class IntelAMTConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode openConnectionMode)
        {
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
        }
    }
}
