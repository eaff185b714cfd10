/*
 * Declares a connection type from a resource display name, a ConnectionType value and an icon
 * name. Its flags enable external and built-in use and disable embedded sessions and connection
 * overrides.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ControlUpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ControlUpConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_ControlUp, ConnectionType.ControlUp, SvgNames.ControlUp)
        {
            SupportExternal = true;
            SupportEmbedded = false;
            SupportBuiltIn = true;
            SupportConnectionOverrides = false;
        }
    }
}
