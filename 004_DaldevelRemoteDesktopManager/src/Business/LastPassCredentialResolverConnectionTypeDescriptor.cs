using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of a LastPass vault. This program has no resolver for the type: it is listed,
    /// but SupportService reports it as unsupported.
    /// </summary>
    public class LastPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public LastPassCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_LastPass, CredentialResolverConnectionType.LastPass, SvgNames.LastPass)
        {
        }
    }
}
