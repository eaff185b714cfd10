/*
 * Registers one password-manager source of credentials. The base constructor receives its display
 * name resource, its CredentialResolverConnectionType value and its icon name, and CreateResolver
 * wraps each credentials entry in a new resolver of the matching kind.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A site of a LastPass account's vault.
    /// </summary>
    public class LastPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Groups this source with the other password managers.
        /// </summary>
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialLastPassResolver(credentialsConnection);
        }

        public LastPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_LastPass, CredentialResolverConnectionType.LastPass, SvgNames.LastPass)
        {
        }
    }
}
