/*
 * Declares a connector descriptor that adds nothing to ConnectionConnectorDescriptor.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class WindowsVirtualPCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
