using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a Pleasant password server. This program has no resolver for the type: it is
    /// listed, but SupportService reports it as unsupported.
    /// </summary>
    public class PleasantPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public PleasantPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PleasantPasswordServer, CredentialResolverConnectionType.PleasantPasswordServer, SvgNames.PleasantPasswordServer)
        {
        }
    }
}
