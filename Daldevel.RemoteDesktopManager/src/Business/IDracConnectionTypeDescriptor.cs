/*
 * Describes the iDRAC connection type, which opens embedded or external and supports reconnecting.
 * Its only location is a URL in the connection's IDrac sub-object. The generic host is the URL's
 * host part, and the parameter is the full URL. User name and password map to plain IDrac fields.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class IDracConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public IDracConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_IDrac, Daldevel.RemoteDesktopManager.ConnectionType.IDrac, Daldevel.RemoteDesktopManager.Managers.SvgNames.DellIDrac)
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportReconnectEmbedded = true;
            SupportBuiltIn = true;
            SupportConnectionOverrides = true;
        }
        /// <summary>
        /// This type carries no operating system by default.
        /// </summary>
        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        public override string GetHost(Connection connection)
        {
            try
            {
                var uri = new System.Uri(connection.IDrac.Url);
                return uri.Host;
            }
            catch
            {
                // Any parse failure gives null, including a null URL or text with no scheme, such
                // as "drac01".
                return null;
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.IDrac.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.IDrac.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The full URL, not just the host, is shown as the parameter.
            return connection.IDrac.Url;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // Stored as given; the method always returns true.
            connection.IDrac.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.IDrac.UserName = userName;
        }
    }
}
