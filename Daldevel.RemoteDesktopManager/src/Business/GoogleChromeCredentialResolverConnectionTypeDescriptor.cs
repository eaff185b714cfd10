using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A login saved in the Google Chrome browser. This program has no resolver for the type:
    /// it is listed, but SupportService reports it as unsupported.
    /// </summary>
    public class GoogleChromeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public GoogleChromeCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_GoogleChrome, CredentialResolverConnectionType.GoogleChrome, SvgNames.GoogleChrome)
        {
        }
    }
}
