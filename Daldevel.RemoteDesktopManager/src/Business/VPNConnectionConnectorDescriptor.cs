/*
 * Declares a connector descriptor that inherits all of ConnectionConnectorDescriptor's behavior
 * unchanged.
 */
using System.Security.Principal;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VPNConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
