using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// What this program can do on this machine.
    /// </summary>
    public static class SupportService
    {
        /// <summary>
        /// Whether credentials of the type can be resolved here: its descriptor must give a
        /// resolver (types whose source this program cannot reach give none).
        /// </summary>
        public static bool IsSupported(CredentialResolverConnectionTypeDescriptor descriptor)
        {
            return descriptor != null && descriptor.CreateResolver(new CredentialsConnection { CredentialType = descriptor.ConnectionType, ConnectionSubType = descriptor.SubType }) != null;
        }
    }
}
