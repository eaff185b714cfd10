namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The recently used entries kept on the data source; none by default (the program keeps
    /// them locally).
    /// </summary>
    public class MRUSubDataSource : SubDataSource
    {
    }
}
