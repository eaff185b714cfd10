/*
 * Describes a deprecated cloud connection type that opens only embedded. Its credentials live in
 * the connection's GoogleDrive sub-object, the same fields the GoogleDrive descriptor reads, so
 * entries of both types share one credential layout. While GoogleDrive.Anonymous is set, both
 * credential getters return null. Only a non-empty user name clears that flag.
 */
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleCloudConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleCloudConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_GoogleCloud, Daldevel.RemoteDesktopManager.ConnectionType.GoogleCloud, Daldevel.RemoteDesktopManager.Managers.SvgNames.GoogleCloud)
        {
            SupportExternal = false;
            ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Cloud;
            SupportLogCloseEmbedded = ConnectionLogCloseMode.LogOff;
            SupportEmbedded = true;
            // Marks the type as deprecated while keeping it fully described, so existing entries
            // still load and open.
            IsDeprecated = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // An anonymous connection hides any stored password.
            if (connection == null || connection.GoogleDrive.Anonymous)
            {
                return null;
            }
            return connection.GoogleDrive.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.GoogleDrive.Anonymous)
            {
                return null;
            }
            return connection.GoogleDrive.UserName;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            // Unlike SetHostUserName, writing a password leaves Anonymous unchanged. A password
            // alone therefore does not make GetHostPassword return it on an anonymous connection.
            connection.GoogleDrive.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            connection.GoogleDrive.UserName = userName;
            // A null or empty user name is stored but keeps the connection anonymous if it already
            // was.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.GoogleDrive.Anonymous = false;
            }
        }
    }
}
