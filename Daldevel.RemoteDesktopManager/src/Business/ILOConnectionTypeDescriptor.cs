/*
 * Describes the iLO connection type, which opens embedded or external and supports reconnecting.
 * Its location is the URL in the connection's ILO sub-object. GetHost extracts the URL's host
 * part, and SetHost writes the given value as the entire URL. User name and password map to plain
 * ILO fields.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ILOConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ILOConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_Ilo, Daldevel.RemoteDesktopManager.ConnectionType.HpILO, Daldevel.RemoteDesktopManager.Managers.SvgNames.HPILo)
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportReconnectEmbedded = true;
            SupportBuiltIn = true;
            SupportConnectionOverrides = true;
        }
        public override string DefaultOS
        {
            get
            {
                // This type carries no operating system by default.
                return "None";
            }
        }
        public override string[] Keywords
        {
            get
            {
                // A new array is built on each read.
                return new string[] { "HP", "ILO" };
            }
        }

        public override string GetHost(Connection connection)
        {
            try
            {
                var uri = new System.Uri(connection.ILO.Url);
                return uri.Host;
            }
            catch
            {
                // A null URL or text without a scheme cannot be parsed as an absolute URI, so null
                // is returned instead of an exception.
                return null;
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ILO.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ILO.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // The full URL is used as the parameter text.
            return connection.ILO.Url;
        }

        public override void SetHost(Connection connection, string host)
        {
            // Replaces the whole URL, scheme and path included, with the given text.
            connection.ILO.Url = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {

            // Stored as given; the method always returns true.
            connection.ILO.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.ILO.UserName = userName;
        }
    }
}
