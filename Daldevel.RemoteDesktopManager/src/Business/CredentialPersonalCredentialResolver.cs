/*
 * Resolves credentials from the personal connection the owner points to. The destination selects
 * which personal connection ID is used: gateway, dialing, file transfer, data entry, or the
 * owner's main one otherwise. A data-entry personal connection is resolved by ResolveDataEntry.
 * Any other type goes back through CredentialTypeManager.ResolveCredentials in External mode, and
 * its user name, domain, password, email and UPN are copied.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;

    public class CredentialPersonalCredentialResolver : CredentialResolver
    {
        public CredentialPersonalCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            Connection privateConnection;

            // Owner is read in every branch, so it must not be null here.
            if (destination == CredentialRepositoryDestination.Gateway)
            {
                privateConnection = PrivateConnectionService.FindConnection(owner.RDP.GatewayPersonalConnectionID);
            }
            else if (destination == CredentialRepositoryDestination.Dialing)
            {
                privateConnection = PrivateConnectionService.FindConnection(owner.VPN.PersonalConnectionID);
            }
            else if (destination == CredentialRepositoryDestination.FileTransferProtocol)
            {
                privateConnection = PrivateConnectionService.FindConnection(owner.Tools.PersonalConnectionID);
            }
            else if (destination == CredentialRepositoryDestination.DataEntry)
            {
                privateConnection = PrivateConnectionService.FindConnection(owner.DataEntry.PersonalConnectionID);
            }
            else
            {
                privateConnection = PrivateConnectionService.FindConnection(owner.PersonalConnectionID);
            }

            if(privateConnection == null)
            {
                // When no personal connection is found, Execute still reports success, with no
                // values set.
                return true;
            }

            if (privateConnection.ConnectionType == ConnectionType.DataEntry)
            {
                return this.ResolveDataEntry(privateConnection);
            }

            var credential = CredentialTypeManager.ResolveCredentials(privateConnection, owner, destination, CredentialResolveMode.External);

            if (credential == null)
            {
                // A null result from the nested resolution returns false.
                return false;
            }

            this.UserName = credential.UserName;
            this.Domain = credential.Domain;
            this.Password = credential.Password;
            this.AssociatedEmail = credential.AssociatedEmail;
            this.UPN = credential.UPN;
            return true;
        }
    }
}
