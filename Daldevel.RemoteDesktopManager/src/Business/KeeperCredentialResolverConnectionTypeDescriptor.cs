using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A record of a Keeper vault. This program has no resolver for the type: it is listed, but
    /// SupportService reports it as unsupported.
    /// </summary>
    public class KeeperCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public KeeperCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Keeper, CredentialResolverConnectionType.Keeper, SvgNames.Keeper)
        {
        }
    }
}
