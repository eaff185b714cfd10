using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of a SOLROTIA vault. This program has no resolver for the type: it is listed,
    /// but SupportService reports it as unsupported.
    /// </summary>
    public class SOLROTIACredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public SOLROTIACredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SOLROTIA, CredentialResolverConnectionType.SOLROTIA, SvgNames.SOLROTIA)
        {
        }
    }
}
