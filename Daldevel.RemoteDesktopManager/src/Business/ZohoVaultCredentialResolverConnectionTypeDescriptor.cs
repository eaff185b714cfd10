using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A secret of a Zoho Vault. This program has no resolver for the type: it is listed, but
    /// SupportService reports it as unsupported.
    /// </summary>
    public class ZohoVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public ZohoVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_ZohoVault, CredentialResolverConnectionType.ZohoVault, SvgNames.ZohoVault)
        {
        }
    }
}
