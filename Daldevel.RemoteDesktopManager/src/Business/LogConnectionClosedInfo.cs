namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The end of a logged session, written on the row whose ID is ResultID.
    /// </summary>
    public class LogConnectionClosedInfo : LogConnectionInfo
    {
        public LogConnectionClosedInfo()
        {
            this.EndDateTimeUtc = this.StartDateTimeUtc;
            this.EndDateTime = this.StartDateTime;
        }

        public LogConnectionClosedInfo(Connection connection, string resultID)
            : this()
        {
            this.Connection = connection;
            this.ResultID = resultID;
        }

        /// <summary>
        /// Seconds the session was active.
        /// </summary>
        public int ActiveTime { get; set; }

        public LogConnectionClosedMode CloseMode { get; set; }

        public string ClosePrompt { get; set; }

        public bool HasSessionRecording { get; set; }

        public string ResultID { get; set; }
    }
}
