using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Credentials kept in the Windows credential vault of the user; that vault does not exist
    /// on this system, so they cannot be resolved here. This program has no resolver for the
    /// type: it is listed, but SupportService reports it as unsupported.
    /// </summary>
    public class WindowsVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.PasswordManagers;

        public WindowsVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_WindowsVault, CredentialResolverConnectionType.WindowsVault, SvgNames.WindowsVault)
        {
        }
    }
}
