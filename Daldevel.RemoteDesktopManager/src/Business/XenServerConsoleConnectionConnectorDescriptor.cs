/*
 * Declares a connector descriptor with no members; ConnectionConnectorDescriptor supplies
 * everything.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class XenServerConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
