using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which log rows a purge (or its backup) takes: those made on or before Date, of the
    /// current vault or of all, with or without the administration rows.
    /// </summary>
    public class DeleteConnectionLogFilter
    {
        public bool AllRepositories { get; set; }

        public DateTime Date { get; set; }

        public bool IncludeAdministrationLogs { get; set; }
    }
}
