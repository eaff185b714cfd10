/*
 * Declares the DeskRoll connection type as embedded-only, with connection overrides, credentials
 * and the credential repository enabled, and the external-session category. Host user name and
 * password are stored on the connection's DeskRoll settings.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DeskRollConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DeskRollConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_DeskRoll, ConnectionType.DeskRoll, SvgNames.DeskRoll)
        {
            SupportEmbedded = true;
            SupportExternal = false;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
			ConnectionCategory = ConnectionCategory.ExternalSession;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // There is no null check on connection or connection.DeskRoll, and the method reports
            // success whenever the assignment completes.
            connection.DeskRoll.Password = password;
            
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.DeskRoll.UserName = userName;
        }
    }
}
