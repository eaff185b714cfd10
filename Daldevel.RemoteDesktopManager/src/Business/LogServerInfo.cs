namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A message for the data source's server log.
    /// </summary>
    public class LogServerInfo
    {
        public string ContextID { get; set; }

        public string Message { get; set; }

        public int MessageCategory { get; set; }

        public int MessageType { get; set; }

        public string Title { get; set; }
    }
}
