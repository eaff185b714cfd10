namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The VPN of an entry opened.
    /// </summary>
    public class LogVPNOpenedInfo : LogConnectionInfo
    {
        public LogVPNOpenedInfo()
        {
        }

        public LogVPNOpenedInfo(Connection connection)
            : base(connection)
        {
        }
    }
}
