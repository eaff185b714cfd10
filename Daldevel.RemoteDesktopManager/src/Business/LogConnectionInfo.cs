namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A log event about one entry.
    /// </summary>
    public class LogConnectionInfo : LogInfo
    {
        public LogConnectionInfo()
        {
        }

        public LogConnectionInfo(Connection connection)
        {
            this.Connection = connection;
        }

        public Connection Connection { get; set; }

        /// <summary>
        /// What the user answered when asked why the entry is used.
        /// </summary>
        public string Prompt { get; set; }

        public string TicketNumber { get; set; }
    }
}
