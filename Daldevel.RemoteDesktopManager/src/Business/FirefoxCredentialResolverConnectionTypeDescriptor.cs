using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A login saved in the Firefox browser. This program has no resolver for the type: it is
    /// listed, but SupportService reports it as unsupported.
    /// </summary>
    public class FirefoxCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public FirefoxCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Firefox, CredentialResolverConnectionType.Firefox, SvgNames.Firefox)
        {
        }
    }
}
