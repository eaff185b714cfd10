using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A database connection string kept in the credential entry
    /// (Credentials.ConnectionString), handed to the database entries that use it.
    /// </summary>
    public class ConnectionStringCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ConnectionStringCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_ConnectionString, CredentialResolverConnectionType.ConnectionString, SvgNames.ConnectionString)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialNoneResolver(credentialsConnection);
        }
    }
}
