/*
 * Makes the vault-manager credential type available. The base class receives its display name,
 * type value and icon, and CreateResolver gives each credentials entry of that type a resolver of
 * its own.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a Password Vault Manager data source.
    /// </summary>
    public class PasswordVaultManagerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordVaultManagerResolver(credentialsConnection);
        }

        /// <summary>
        /// The base class receives the display name, the type value and the icon, in that order.
        /// </summary>
        public PasswordVaultManagerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordVaultManager, CredentialResolverConnectionType.PasswordVaultManager, SvgNames.PasswordVaultManager)
        {
        }
    }
}
