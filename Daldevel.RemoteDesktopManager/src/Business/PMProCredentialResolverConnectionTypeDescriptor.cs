using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of a Password Manager Pro server. This program has no resolver for the type:
    /// it is listed, but SupportService reports it as unsupported.
    /// </summary>
    public class PMProCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public PMProCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PMPro, CredentialResolverConnectionType.PMPro, SvgNames.PMPro)
        {
        }
    }
}
