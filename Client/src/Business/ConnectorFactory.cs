using Client.Business.Connectors;
using Client.Views.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Client.Business
{
    /// <summary>
    /// The connectors of the entry types this client opens itself: RDP in an RDPControl, VNC
    /// and Apple Remote Desktop in an ARDControl, the SSH shell (and the PuTTY type's native SSH
    /// shell, its variant 2) in a terminal, a Web Browser entry in a web view, each in a tab of
    /// the main window; a Dropbox entry signs its account in (DropBoxConnector). A type
    /// whose entries can't be opened outside the main window opens embedded; opened external, a
    /// Web Browser entry goes to the user's browser; for other types, or an external opening,
    /// there is no connector (null).
    /// </summary>
    public class ConnectorFactory : Core.IConnectorFactory
    {
        public BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded)
        {
            return this.ConnectorForConnectionTypeDescriptor(descriptor, embedded, 0);
        }

        public BaseConnector ConnectorForConnectionTypeDescriptor(ConnectionTypeDescriptor descriptor, bool embedded, int variant)
        {
            if (descriptor == null)
            {
                return null;
            }

            if (!embedded && !descriptor.SupportExternal)
            {
                embedded = descriptor.SupportEmbedded;
            }

            if (!embedded)
            {
                return descriptor.ConnectionType == ConnectionType.Web ? new WebBrowserConnector(descriptor) : null;
            }

            switch (descriptor.ConnectionType)
            {
                case ConnectionType.RDPConfigured:
                    return new EmbeddedSessionConnector(descriptor, (connection, mode) => new RDPEmbeddedView(connection, mode));
                case ConnectionType.VNC:
                case ConnectionType.AppleRemoteDesktop:
                    return new EmbeddedSessionConnector(descriptor, (connection, mode) => new ARDEmbeddedView(connection, mode));
                case ConnectionType.SSH:
                case ConnectionType.Putty when variant == PuttyConnectionTypeDescriptor.SubModeSshShellIndex:
                    return new EmbeddedSessionConnector(descriptor, (connection, mode) => new SshShellEmbeddedView(connection, mode));
                case ConnectionType.Web:
                    return new EmbeddedSessionConnector(descriptor, (connection, mode) => new WebBrowserEmbeddedView(connection, mode));
                case ConnectionType.DropBox:
                    return new DropBoxConnector(descriptor);
                default:
                    return null;
            }
        }
    }
}
