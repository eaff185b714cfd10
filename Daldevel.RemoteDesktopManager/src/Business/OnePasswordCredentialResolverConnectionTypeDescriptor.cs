/*
 * Describes a password-manager credential source to the rest of the program. The display name,
 * type value and icon go to the base constructor, and CreateResolver builds the resolver that
 * fetches the credentials.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An item of a 1Password vault, local or on the web.
    /// </summary>
    public class OnePasswordCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        /// <summary>
        /// A new resolver for every call, bound to the credentials entry passed in.
        /// </summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialOnePasswordResolver(credentialsConnection);
        }

        public OnePasswordCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_OnePassword, CredentialResolverConnectionType.OnePassword, SvgNames.OnePassword)
        {
        }
    }
}
