namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a data source keeps its entries.
    /// </summary>
    public enum DataSourceCategoryDetail
    {
        File,

        Database,
    }
}
