using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Core
{
    /// <summary>
    /// Makes the connector that opens an entry of a given type, embedded or external. The client
    /// implements it and hands it to ConnectionTypeManager.ConnectorFactory at its start.
    /// </summary>
    public interface IConnectorFactory
    {
        /// <summary>
        /// The type's usual connector for the chosen hosting.
        /// </summary>
        BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded);

        /// <summary>
        /// One of the type's connector variants, numbered as the type's sub modes
        /// (ConnectionTypeDescriptor.GetSubModes).
        /// </summary>
        BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded, int variant);
    }
}
