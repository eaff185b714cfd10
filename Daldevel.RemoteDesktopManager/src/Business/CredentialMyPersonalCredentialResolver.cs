using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Uses the user's own personal credentials (kept in the user's options and made into a
    /// credential entry by TemplateService.CreateMyPersonalCredentials), resolved by their type
    /// like any credential entry.
    /// </summary>
    public class CredentialMyPersonalCredentialResolver : CredentialResolver
    {
        public CredentialMyPersonalCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var personal = TemplateService.CreateMyPersonalCredentials(false);
            if (personal == null)
            {
                // No personal credentials set: the entry goes on without credentials.
                return true;
            }

            var resolver = CredentialTypeManager.ResolveCredentials(personal, owner, destination, this.CredentialResolveMode);
            if (resolver == null)
            {
                return false;
            }

            this.UserName = resolver.UserName;
            this.Domain = resolver.Domain;
            this.Password = resolver.Password;
            this.Description = resolver.Description;
            this.AssociatedEmail = resolver.AssociatedEmail;
            this.UPN = resolver.UPN;
            this.DataPrivateKey = resolver.DataPrivateKey;
            return true;
        }
    }
}
