namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether the entry is a favorite: True or False.
    /// </summary>
    public class SearchIsFavoriteDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.IsFavorite;

        protected override string GetText(Connection connection) => (connection.ConnectionType == ConnectionType.Favorite).ToString();
    }
}
