using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using OtpNet;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The second factor asked for before a data source opens.
    /// </summary>
    public static class TwoFactorService
    {
        /// <summary>
        /// Whether the user passes the data source's second factor: always without one; for an
        /// authenticator app, when the code the user types is the current one of the data
        /// source's key; for Duo, when Duo takes the passcode the user types. The other kinds
        /// can't be checked by this program, so the user is told and does not pass.
        /// </summary>
        public static bool ValidateDataSourceMode(TwoFactorInfo twoFactorInfo, BaseConnectionDataSource dataSource)
        {
            if (twoFactorInfo == null || !twoFactorInfo.IsAvailable)
            {
                return true;
            }

            if (twoFactorInfo.AuthenticationType == TwoFactorAuthenticationType.GoogleAuth && !string.IsNullOrEmpty(dataSource?.GoogleAuthenticator))
            {
                var code = UIService.ShowPassPortalTwoFactorLogin(LocalizationService.GetEnumText(twoFactorInfo.AuthenticationType));
                if (string.IsNullOrEmpty(code))
                {
                    return false;
                }

                var totp = new Totp(Base32Encoding.ToBytes(dataSource.GoogleAuthenticator));
                return totp.VerifyTotp(code.Trim(), out _, new VerificationWindow(1, 1));
            }

            // Duo: set up first when the data source has no Duo keys yet, then a passcode that Duo
            // checks.
            if (twoFactorInfo.AuthenticationType == TwoFactorAuthenticationType.Duo)
            {
                return (!string.IsNullOrEmpty(dataSource.DuoIntegrationKey) || UIService.ShowDuoFactor(dataSource))
                    && new Services.DuoAuthenticationService().Prompt(dataSource).IsAllowed;
            }

            UIService.ShowErrorMessage(string.Format(MsgResources.TheTwoFactorAuthenticationXIsNotSupported, LocalizationService.GetEnumText(twoFactorInfo.AuthenticationType)));
            return false;
        }
    }
}
