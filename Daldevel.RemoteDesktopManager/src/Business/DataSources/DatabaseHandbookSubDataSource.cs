namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The documentation pages of a database data source, reached through its database.
    /// </summary>
    public class DatabaseHandbookSubDataSource : HandbookSubDataSource
    {
        protected DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;
    }
}
