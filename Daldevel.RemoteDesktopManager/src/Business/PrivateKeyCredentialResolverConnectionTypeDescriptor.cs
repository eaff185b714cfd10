using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An SSH private key (with its passphrase and the user name it signs in with) kept in the
    /// credential entry.
    /// </summary>
    public class PrivateKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PrivateKeyCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PrivateKey, CredentialResolverConnectionType.PrivateKey, SvgNames.PrivateKey)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialNoneResolver(credentialsConnection);
        }
    }
}
