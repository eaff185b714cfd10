namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The name of the secure folder the entry belongs to.
    /// </summary>
    public class SearchSecurityGroupDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.SecurityGroup;

        protected override string GetText(Connection connection) => Kernel.ConnectionService.FindConnection(connection.SecurityGroup.ToString())?.Name;
    }
}
