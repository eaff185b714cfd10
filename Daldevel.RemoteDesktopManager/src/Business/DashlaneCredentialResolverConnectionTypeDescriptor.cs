using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of a Dashlane vault. This program has no resolver for the type: it is listed,
    /// but SupportService reports it as unsupported.
    /// </summary>
    public class DashlaneCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public DashlaneCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Dashlane, CredentialResolverConnectionType.Dashlane, SvgNames.Dashlane)
        {
        }
    }
}
