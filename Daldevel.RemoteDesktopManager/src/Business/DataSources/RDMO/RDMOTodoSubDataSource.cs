namespace Daldevel.RemoteDesktopManager.Business.DataSources.RDMO
{
    /// <summary>
    /// To-do view for the RDMO data source; it adds nothing to the base to-do behaviour.
    /// </summary>
    public class RDMOTodoSubDataSource : TodoSubDataSource
    {
        public RDMOTodoSubDataSource()
            : base()
        { }
    }
}
