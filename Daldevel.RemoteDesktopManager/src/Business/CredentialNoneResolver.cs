namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The resolver of the default credential type (None) and of the other types that keep their
    /// values in the credential itself (connection string, private key): it gives the user name,
    /// domain, password and private key stored in the credential section, asking nothing.
    /// </summary>
    public class CredentialNoneResolver : CredentialResolver
    {
        public CredentialNoneResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credentials = this.credentialsConnection ?? credConnection?.Credentials;
            if (credentials == null)
            {
                return false;
            }

            this.UserName = credentials.UserName;
            this.Domain = credentials.Domain;
            this.Password = credentials.Password;
            this.CanUseInsecure = credentials.CanUseInsecure;
            this.AssociatedEmail = credConnection?.MetaInformation?.AssociatedEmail;
            this.UPN = credConnection?.MetaInformation?.UPN;

            var privateKey = credentials.ToPrivateKey();
            if (!DataPrivateKey.IsEqual(privateKey, new DataPrivateKey()))
            {
                this.DataPrivateKey = privateKey;
            }

            return true;
        }
    }
}
