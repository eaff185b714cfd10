using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Opens one entry: embedded in a tab of the main window, or as an external client. The
    /// client's connector factory (Core.IConnectorFactory) makes the connector that fits the
    /// entry type and the way it opens.
    /// </summary>
    public abstract class BaseConnector
    {
        protected BaseConnector(ConnectionTypeDescriptor descriptor, bool embedded)
        {
            this.Descriptor = descriptor;
            this.Embedded = embedded;
        }

        public ConnectionTypeDescriptor Descriptor { get; }

        /// <summary>
        /// Whether the session is hosted in a tab of the main window.
        /// </summary>
        public bool Embedded { get; }

        /// <summary>
        /// Opens the entry; the result names the external process, if any.
        /// </summary>
        public abstract ConnectionResult Connect(Connection connection);
    }
}
