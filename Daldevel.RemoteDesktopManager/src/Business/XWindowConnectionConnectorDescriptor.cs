/*
 * Declares a connector descriptor whose behavior is entirely inherited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class XWindowConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
