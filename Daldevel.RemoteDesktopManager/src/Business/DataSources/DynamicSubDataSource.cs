namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries that a data source builds when it is read (dynamic folders); none by default.
    /// </summary>
    public class DynamicSubDataSource : SubDataSource
    {
    }
}
