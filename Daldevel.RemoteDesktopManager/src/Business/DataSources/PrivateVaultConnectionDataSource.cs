using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The signed-in user's personal vault in a data source whose security keeps one
    /// (IsPrivateVaultDatabaseSupported): its entries are the XML text that the security gives
    /// (GetPrivateConnections) and saves (SavePersonalConnections) for that user.
    /// </summary>
    public class PrivateVaultConnectionDataSource : BaseXmlConnectionDataSource
    {
        private readonly BaseConnectionDataSource owner;

        public PrivateVaultConnectionDataSource(BaseConnectionDataSource owner)
        {
            this.owner = owner;
            this.Name = owner.Name;
        }

        public override DataSourceType DataSourceType => DataSourceType.PrivateVault;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Document;

        public override string SvgName => this.owner.SvgName;

        public override string TypeName => "Private Vault";

        public override bool DeleteConnection(Connection connection)
        {
            var connections = this.GetConnections().ToList();
            return DoRemove(connections, connection) && this.owner.Security.SavePersonalConnections(this.WriteXml(connections.ToArray()));
        }

        public override Connection[] GetConnections()
        {
            return this.ReadXml(this.owner.Security.GetPrivateConnections());
        }

        /// <summary>
        /// True when the entry was there and is replaced, false when it is added, null when the
        /// data source did not save it.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            var connections = this.GetConnections().ToList();
            var existed = DoRemove(connections, connection);
            DoAdd(connections, connection);
            return this.owner.Security.SavePersonalConnections(this.WriteXml(connections.ToArray())) ? existed : (bool?)null;
        }
    }
}
