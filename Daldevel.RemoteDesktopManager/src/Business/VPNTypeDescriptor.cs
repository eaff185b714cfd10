namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes one way of opening an entry's VPN (a VPNApplication and its variant): where the
    /// credentials it signs in with are kept. They are kept in the entry's VPN section.
    /// </summary>
    public class VPNTypeDescriptor
    {
        public VPNTypeDescriptor(VPNApplication application, string applicationSubType)
        {
            this.Application = application;
            this.ApplicationSubType = applicationSubType ?? string.Empty;
        }

        public VPNApplication Application { get; }

        public string ApplicationSubType { get; }

        public virtual void SetDomain(Connection connection, string domain)
        {
            connection.VPN.Domain = domain;
        }

        public virtual void SetPassword(Connection connection, string password)
        {
            connection.VPN.Password = password;
        }

        public virtual void SetUserName(Connection connection, string userName)
        {
            connection.VPN.UserName = userName;
        }
    }
}
