/*
 * Picks a connector from the connection's SubMode. SubMode 0 asks the factory for a non-embedded
 * connector whatever the open mode, and every other SubMode returns null.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business.Connectors;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class FtpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (connection.SubMode == 0)
            {
                return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, false);
            }

            if (connection.SubMode == 1 && openConnectionMode != OpenConnectionMode.External)
            {
                return null;
            }

            return null;
        }
    }
}
