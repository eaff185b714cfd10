/*
 * Registers the RDCommander connection type with its name, enum value and icon, and sets the ways
 * it can be opened.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RDCommanderConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RDCommanderConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_RDCommander, ConnectionType.RDCommander, SvgNames.RDCommander)
        {
            // External and built-in opening are on; embedded mode and connection overrides are
            // off.
            this.SupportExternal = true;
            this.SupportEmbedded = false;
            this.SupportBuiltIn = true;
            this.SupportConnectionOverrides = false;
        }
    }
}
