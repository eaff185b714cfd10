namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The name of the contact entry the entry links to.
    /// </summary>
    public class SearchContactReferenceDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.ContactReference;

        protected override string GetText(Connection connection) => Kernel.ConnectionService.FindConnection(connection.MetaInformation.ContactLinkID)?.Name;
    }
}
