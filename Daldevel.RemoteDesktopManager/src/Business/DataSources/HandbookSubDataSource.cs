namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The documentation pages kept with the entries; none by default.
    /// </summary>
    public class HandbookSubDataSource : SubDataSource
    {
    }
}
