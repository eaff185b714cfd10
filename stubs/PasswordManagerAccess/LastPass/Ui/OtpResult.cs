// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.LastPass.Ui
{
    /// <summary>
    /// A one-time passcode the user typed, or a cancel (empty passcode).
    /// </summary>
    public class OtpResult
    {
        public OtpResult(string passcode, bool rememberMe)
        {
            this.Passcode = passcode;
            this.RememberMe = rememberMe;
        }

        public static OtpResult Cancel => new OtpResult(string.Empty, false);

        public string Passcode { get; }

        public bool RememberMe { get; }
    }
}
