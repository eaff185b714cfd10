/*
 * Declares the credential type whose entries are resolved against a password server. It passes
 * display name, type value and icon to the base, and makes a new resolver per credentials entry.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A password of a Passwordstate server, picked by password list.
    /// </summary>
    public class PasswordstateCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Places this type in the PasswordManagers category, next to the other vault sources.
        /// </summary>
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordstateResolver(credentialsConnection);
        }

        public PasswordstateCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Passwordstate, CredentialResolverConnectionType.Passwordstate, SvgNames.Passwordstate)
        {
        }
    }
}
