using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The criteria of a connection log search; the criteria given are all required, and text
    /// criteria other than names match anywhere in the value.
    /// </summary>
    public class LogFilter
    {
        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        public Guid? ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? EndDateUTC { get; set; }

        public string GroupName { get; set; }

        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string Message { get; set; }

        public string Prompt { get; set; }

        public string RepositoryID { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? StartDateUTC { get; set; }

        public string TicketNumber { get; set; }

        public string UserName { get; set; }
    }
}
