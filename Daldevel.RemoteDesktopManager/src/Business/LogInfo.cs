using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a data source's log writes for one event: the message and comment and when it
    /// happened (local and UTC); the time is now unless the caller sets another.
    /// </summary>
    public abstract class LogInfo
    {
        protected LogInfo()
        {
            this.StartDateTimeUtc = DateTime.UtcNow;
            this.StartDateTime = this.StartDateTimeUtc.ToLocalTime();
        }

        public string Comment { get; set; }

        public DateTime? EndDateTime { get; set; }

        public DateTime? EndDateTimeUtc { get; set; }

        /// <summary>
        /// Whether a failure to write the row is also written to the program's log before it is
        /// thrown back.
        /// </summary>
        public bool HandleException { get; set; } = true;

        public string Message { get; set; }

        /// <summary>
        /// The vault the event belongs to; empty for the default one.
        /// </summary>
        public string RepositoryID { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime StartDateTimeUtc { get; set; }
    }
}
