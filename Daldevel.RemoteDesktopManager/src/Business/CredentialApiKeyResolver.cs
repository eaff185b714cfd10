namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The resolver of API key credentials: the API identifier is the user name and the key the
    /// password.
    /// </summary>
    public class CredentialApiKeyResolver : CredentialResolver
    {
        public CredentialApiKeyResolver(CredentialsConnection credentialsConnection)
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

            this.UserName = credentials.APIID;
            this.Password = credentials.APIKey;
            this.Description = credentials.APIUrl;
            this.AssociatedEmail = credConnection?.MetaInformation?.AssociatedEmail;
            this.UPN = credConnection?.MetaInformation?.UPN;
            return true;
        }
    }
}
