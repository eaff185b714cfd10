using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A secret of a Secret Server. This program has no resolver for the type: it is listed,
    /// but SupportService reports it as unsupported.
    /// </summary>
    public class SecretServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public SecretServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SecretServer, CredentialResolverConnectionType.SecretServer, SvgNames.SecretServer)
        {
        }
    }
}
