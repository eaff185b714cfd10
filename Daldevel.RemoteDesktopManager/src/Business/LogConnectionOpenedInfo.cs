using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry opened. ResultID is the text form of the new log row's ID; the caller keeps it to
    /// log the session's end on the same row (LogConnectionClosedInfo.ResultID).
    /// </summary>
    public class LogConnectionOpenedInfo : LogConnectionInfo
    {
        public LogConnectionOpenedInfo()
        {
            this.ResultID = Guid.NewGuid().ToString();
            this.ConnectionLogMessage = ConnectionLogMessage.Open;
        }

        public LogConnectionOpenedInfo(Connection connection)
            : this()
        {
            this.Connection = connection;
        }

        public ConnectionLogMessage ConnectionLogMessage { get; set; }

        public string ConnectionUserName { get; set; }

        public bool IsEmbedded { get; set; }

        public OpenConnectionMode OpenConnectionMode { get; set; }

        public string ResultID { get; set; }

        /// <summary>
        /// Whether the session's end will be logged; only such rows count as open sessions.
        /// </summary>
        public bool SupportClose { get; set; } = true;
    }
}
