namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A VPN session of an entry, from its start to its end.
    /// </summary>
    public class LogVPNClosedInfo : LogConnectionInfo
    {
        public LogVPNClosedInfo()
        {
        }

        public LogVPNClosedInfo(Connection connection)
            : base(connection)
        {
        }
    }
}
