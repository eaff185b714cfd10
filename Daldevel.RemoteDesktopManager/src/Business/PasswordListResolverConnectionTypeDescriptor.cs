using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A list of accounts kept in the credential entry; the account an entry uses is picked
    /// from it at connect time.
    /// </summary>
    public class PasswordListResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.Dynamic;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordListResolver(credentialsConnection);
        }

        public PasswordListResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PasswordList, CredentialResolverConnectionType.PasswordList, SvgNames.PasswordList)
        {
        }
    }
}
