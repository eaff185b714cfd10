using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a KeePass database. This program has no resolver for the type: it is listed,
    /// but SupportService reports it as unsupported.
    /// </summary>
    public class KeePassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public KeePassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_KeePass, CredentialResolverConnectionType.KeePass, SvgNames.KeePass)
        {
        }
    }
}
