/*
 * Ties a credential type value to its display name, its icon and the password-manager category.
 * CreateResolver produces a fresh resolver for any credentials entry of that type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A password of a Passportal server, picked by client and folder.
    /// </summary>
    public class PassPortalCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPassPortalResolver(credentialsConnection);
        }

        /// <summary>
        /// The name, type value and icon are passed to the base class once, at construction.
        /// </summary>
        public PassPortalCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PassPortal, CredentialResolverConnectionType.PassPortal, SvgNames.PassPortal)
        {
        }
    }
}
