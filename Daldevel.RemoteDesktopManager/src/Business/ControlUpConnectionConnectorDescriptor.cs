/*
 * Declares a connector descriptor that inherits all its behaviour from
 * ConnectionConnectorDescriptor.
 */
using Daldevel.RemoteDesktopManager.Business;
using Core;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class ControlUpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
