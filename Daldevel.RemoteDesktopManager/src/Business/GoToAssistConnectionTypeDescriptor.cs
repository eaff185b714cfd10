/*
 * Describes the GoToAssist connection type. The generic user name maps to the GotoAssist Email
 * field and the password to its Password field. The password setter returns false when there is no
 * connection; the other accessors take the connection as given.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoToAssistConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoToAssistConnectionTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_GoToAssist, Daldevel.RemoteDesktopManager.ConnectionType.GoToAssist, Daldevel.RemoteDesktopManager.Managers.SvgNames.GoToAssist)
        {
            ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Connections;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // Reads the stored password directly, with no anonymous or empty check.
            return connection.GotoAssist.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            // The e-mail address serves as the user name for this type.
            return connection.GotoAssist.Email;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            // Stores the value as given and returns true once a connection exists.
            connection.GotoAssist.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string email)
        {
            // Whatever is passed as the user name is stored in the Email field.
            connection.GotoAssist.Email = email;
        }
    }
}
