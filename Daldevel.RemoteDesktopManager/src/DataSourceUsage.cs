namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The use a data source is licensed for.
    /// </summary>
    public enum DataSourceUsage
    {
        None,

        Document,

        Enterprise,

        All,
    }
}
