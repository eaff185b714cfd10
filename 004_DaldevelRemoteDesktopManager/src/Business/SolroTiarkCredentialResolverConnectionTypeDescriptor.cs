using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account of a SolroTiark vault, found by its safe and keywords. This program has no
    /// resolver for the type: it is listed, but SupportService reports it as unsupported.
    /// </summary>
    public class SolroTiarkCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public SolroTiarkCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SolroTiark, CredentialResolverConnectionType.SolroTiark, SvgNames.SolroTiark)
        {
        }
    }
}
