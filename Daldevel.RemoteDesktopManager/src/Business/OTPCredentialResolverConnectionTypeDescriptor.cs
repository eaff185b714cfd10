using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A secret key from which a one-time code is made at connect time; the code is the
    /// password.
    /// </summary>
    public class OTPCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category => CredentialCategory.Dynamic;

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialOTPResolver(credentialsConnection);
        }

        public OTPCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_OTPSecretKey, CredentialResolverConnectionType.OTPSecretKey, SvgNames.OTP)
        {
        }
    }
}
