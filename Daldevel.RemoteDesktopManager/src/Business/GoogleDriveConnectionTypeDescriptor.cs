/*
 * Describes the Google Drive connection type. It reads and writes the user name and password in
 * the connection's GoogleDrive sub-object, and both getters return null while Anonymous is set.
 * Only the user-name setter is overridden, and it clears Anonymous when given a non-empty value.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleDriveConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleDriveConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_GoogleDrive, Daldevel.RemoteDesktopManager.ConnectionType.GoogleDrive, Daldevel.RemoteDesktopManager.Managers.SvgNames.GoogleDrive)
        {
            // External opening is turned off; the other capability flags keep the base defaults.
            SupportExternal = false;
        }

        public override string GetHostUserName(Connection connection)
        {
            // Anonymous connections report no user name even when one is stored.
            if (connection == null || connection.GoogleDrive.Anonymous)
            {
                return null;
            }
            return connection.GoogleDrive.UserName;
        }
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // Same anonymous rule as GetHostUserName.
            if (connection == null || connection.GoogleDrive.Anonymous)
            {
                return null;
            }
            return connection.GoogleDrive.Password;
        }
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }
            connection.GoogleDrive.UserName = userName;
            // A null or empty value is stored but does not change Anonymous.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.GoogleDrive.Anonymous = false;
            }
        }
    }
}
