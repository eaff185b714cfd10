using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of an AuthAnvil password server. This program has no resolver for the type:
    /// it is listed, but SupportService reports it as unsupported.
    /// </summary>
    public class AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_AuthAnvilPasswordServer, CredentialResolverConnectionType.AuthAnvilPasswordServer, SvgNames.AuthAnvilPasswordServer)
        {
        }
    }
}
