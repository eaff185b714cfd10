/*
 * Declares a vault-based credential type. Its display name, type value and icon go to the base
 * class, and CreateResolver wraps any credentials entry of this type in a new resolver.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of a SolroTiark vault, found by its safe and keywords.
    /// </summary>
    public class SolroTiarkCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        /// <summary>
        /// A new resolver per call, so no state carries over between entries.
        /// </summary>
        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialSolroTiarkResolver(credentialsConnection);
        }

        public SolroTiarkCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SolroTiark, CredentialResolverConnectionType.SolroTiark, SvgNames.SolroTiark)
        {
        }
    }
}
