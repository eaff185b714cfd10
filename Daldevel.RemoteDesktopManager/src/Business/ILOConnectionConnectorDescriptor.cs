/*
 * Asks the factory for this type's connector, choosing embedded or external from the requested
 * open mode and the entry's OpenEmbedded setting.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ILOConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode openConnectionMode)
        {
            bool embedded = false;

            // External mode always wins. OpenEmbedded true with External mode gives a non-embedded
            // connector, while OpenEmbedded false with Embedded mode gives an embedded one.
            if (openConnectionMode != Daldevel.RemoteDesktopManager.OpenConnectionMode.External)
            {
                if (connection.OpenEmbedded || openConnectionMode == Daldevel.RemoteDesktopManager.OpenConnectionMode.Embedded)
                {
                    embedded = true;
                }
            }

            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, embedded);
        }
    }
}
