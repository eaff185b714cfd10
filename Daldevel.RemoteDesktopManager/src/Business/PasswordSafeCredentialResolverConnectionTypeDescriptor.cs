/*
 * Makes the password-database credential type known to the program. It gives the base class its
 * display name, type value and icon, and turns each credentials entry of this type into a new
 * resolver.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a Password Safe database file.
    /// </summary>
    public class PasswordSafeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        /// <summary>
        /// Each entry gets its own resolver, and nothing is shared between calls.
        /// </summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordSafeResolver(credentialsConnection);
        }

        public PasswordSafeCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordSafe, CredentialResolverConnectionType.PasswordSafe, SvgNames.PasswordSafe)
        {
        }
    }
}
