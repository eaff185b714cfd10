using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The default credential type: the user name, domain and password (and a private key) are
    /// kept in the credential entry itself.
    /// </summary>
    public class DefaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DefaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_None, CredentialResolverConnectionType.None, SvgNames.Credentials)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialNoneResolver(credentialsConnection);
        }
    }
}
