/*
 * Searches the HostUserName text with the shared case-insensitive rules; a null value compares as
 * empty.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry's user name.
    /// </summary>
    public class SearchUsernameDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.Username;

        protected override string GetText(Connection connection) => connection.HostUserName;
    }
}
