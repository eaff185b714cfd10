namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's type, by its name (e.g. RDPConfigured).
    /// </summary>
    public class SearchConnectionTypeDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.ConnectionType;

        protected override string GetText(Connection connection) => connection.ConnectionType.ToString();
    }
}
