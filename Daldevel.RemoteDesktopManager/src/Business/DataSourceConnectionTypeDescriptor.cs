/*
 * Registers the data source type with its display name, type value and icon, marks it as a
 * miscellaneous private-cloud entry, and otherwise keeps the base descriptor's defaults.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataSourceConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataSourceConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_DataSource, ConnectionType.DataSource, Daldevel.RemoteDesktopManager.Managers.SvgNames.DataSource)
        {
            this.ConnectionCategory = ConnectionCategory.PrivateCloud;
            this.IsMisc = true;
        }
    }
}
