/*
 * Declares a connector descriptor with no members, inheriting all behaviour from
 * ConnectionConnectorDescriptor.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Core;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
