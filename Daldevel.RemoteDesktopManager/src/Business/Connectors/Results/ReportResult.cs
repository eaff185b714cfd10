namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// What opening a report entry gave: the entry whose report is shown.
    /// </summary>
    public class ReportResult : ConnectionResult
    {
        public ReportResult(Connection connection) : base(connection)
        {
        }
    }
}
