using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An item of the macOS keychain; that keychain does not exist on this system, so it cannot
    /// be resolved here. This program has no resolver for the type: it is listed, but
    /// SupportService reports it as unsupported.
    /// </summary>
    public class AppleKeychainCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public AppleKeychainCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_AppleKeychain, CredentialResolverConnectionType.AppleKeychain, SvgNames.AppleKeychain)
        {
        }
    }
}
