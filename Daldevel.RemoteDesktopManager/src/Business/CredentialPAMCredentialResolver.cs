using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Credentials checked out of the privileged access management (PAM) of the data source's
    /// server. The data sources of this program have no such server, so the resolution fails
    /// with a message.
    /// </summary>
    public class CredentialPAMCredentialResolver : CredentialResolver
    {
        public CredentialPAMCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            this.ShowErrorMessage(MsgResources.TheDataSourceHasNoPrivilegedAccessManagement);
            return false;
        }
    }
}
