using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account given by the SolroTiark application identity manager (AIM) web service. This
    /// program has no resolver for the type: it is listed, but SupportService reports it as
    /// unsupported.
    /// </summary>
    public class SolroTiarkAimCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public SolroTiarkAimCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_SolroTiarkAim, CredentialResolverConnectionType.SolroTiarkAim, SvgNames.SolroTiarkAim)
        {
        }
    }
}
