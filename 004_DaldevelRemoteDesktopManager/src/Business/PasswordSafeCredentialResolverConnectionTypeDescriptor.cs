using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a Password Safe database file.
    /// </summary>
    public class PasswordSafeCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public PasswordSafeCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordSafe, CredentialResolverConnectionType.PasswordSafe, SvgNames.PasswordSafe)
        {
        }
    }
}
