/*
 * Generates a one-time code from the credential's stored OTP key, time step, hash algorithm and
 * code size, and returns it as the resolved password. No user name or domain is set.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.RemoteDesktopManager.Managers;
    using System;

    public class CredentialOTPResolver : CredentialResolver
    {
        public CredentialOTPResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credential = credConnection.Credentials;
            try
            {
                var result = OtpHelper.Generate(credential.OTPKey, credential.OTPTimeStep, credential.OTPHashAlgorithm, credential.OTPCodeSize);

                this.Password = result.Code;

                return true;
            }
            catch (Exception exception)
            {
                // Any exception from generation is shown as a generic error and logged without
                // further handling, so the caller only ever sees false.
                this.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                LogManager.LogSilentErrorWithoutErrorHandling(exception);
            }

            return false;
        }
    }
}
