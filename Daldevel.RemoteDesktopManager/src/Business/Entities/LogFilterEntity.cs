using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Which log lines to read: of one entry or all, within dates, one page.
    /// </summary>
    public class LogFilterEntity
    {
        public Guid? ConnectionID { get; set; }

        public DateTime? FromDate { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; } = 100;

        public DateTime? ToDate { get; set; }

        public string UserName { get; set; }
    }
}
