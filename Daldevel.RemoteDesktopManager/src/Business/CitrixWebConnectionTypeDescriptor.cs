/*
 * Describes a web-based connection type that can run embedded, externally or built in, and can
 * reconnect when embedded. Its target is the URL held in the connection's Citrix settings. The
 * host is derived by parsing that URL, while the password and user name are read and written
 * directly on the same settings.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CitrixWebConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CitrixWebConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_CitrixWeb, ConnectionType.CitrixWeb, Daldevel.RemoteDesktopManager.Managers.SvgNames.CitrixWeb)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportReconnectEmbedded = true;
            this.SupportBuiltIn = true;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override string GetHost(Connection connection)
        {
            // Any exception while building the Uri, such as from a null, empty or relative URL, is
            // swallowed and reported as a null host; for an absolute URL only the host part,
            // without scheme, port or path, is returned.
            try
            {
                var uri = new Uri(connection.Citrix.Url);
                return uri.Host;
            }
            catch
            {
                return null;
            }
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            return connection.Citrix.Password;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.Citrix.Url;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // Stores the password as given and always reports success.
            connection.Citrix.Password = password;

            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Citrix.UserName = userName;
        }
    }
}
