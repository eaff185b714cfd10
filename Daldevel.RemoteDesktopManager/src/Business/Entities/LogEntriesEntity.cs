namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A page of log lines and how many match the filter in all.
    /// </summary>
    public class LogEntriesEntity
    {
        public LogEntryEntity[] Entries { get; set; }

        public int TotalCount { get; set; }
    }
}
