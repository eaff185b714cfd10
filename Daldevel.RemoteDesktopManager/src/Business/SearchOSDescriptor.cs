using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The operating system of the entry's type.
    /// </summary>
    public class SearchOSDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.OS;

        protected override string GetText(Connection connection) => ConnectionTypeManager.GetDescriptor(connection)?.DefaultOS;
    }
}
