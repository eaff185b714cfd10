// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.LastPass.Ui
{
    /// <summary>
    /// What a LastPass sign-in asks the user for a second factor.
    /// </summary>
    public interface IUi
    {
        OobResult ApproveDuo();

        OobResult ApproveLastPassAuth();

        DuoChoice ChooseDuoFactor(DuoDevice[] devices);

        string ProvideDuoPasscode(DuoDevice device);

        OtpResult ProvideGoogleAuthPasscode();

        OtpResult ProvideMicrosoftAuthPasscode();

        OtpResult ProvideYubikeyPasscode();

        void UpdateDuoStatus(DuoStatus status, string text);
    }
}
