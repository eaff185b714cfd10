/*
 * Holds the criteria of an administration-log search as settable properties. The date bounds come
 * both as local and as UTC values, and all of them are nullable.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The criteria of a search in the administration log.
    /// </summary>
    public class LogAdministrationFilter
    {
        public DateTime? EndDate { get; set; }

        public DateTime? EndDateUTC { get; set; }

        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string Message { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? StartDateUTC { get; set; }

        public string TicketNumber { get; set; }

        public string UserName { get; set; }
    }
}
