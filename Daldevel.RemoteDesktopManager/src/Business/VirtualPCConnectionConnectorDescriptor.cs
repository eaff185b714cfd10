/*
 * Declares a connector descriptor that keeps inherited behavior unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class VirtualPCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
