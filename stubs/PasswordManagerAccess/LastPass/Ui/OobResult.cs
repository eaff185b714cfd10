// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.LastPass.Ui
{
    /// <summary>
    /// The answer to an out-of-band confirmation: cancel, wait for the approval, or go on with a
    /// passcode typed instead.
    /// </summary>
    public class OobResult
    {
        private OobResult(bool solved, string passcode, bool rememberMe)
        {
            this.Solved = solved;
            this.Passcode = passcode;
            this.RememberMe = rememberMe;
        }

        public static OobResult Cancel => new OobResult(false, string.Empty, false);

        public bool Solved { get; }

        public string Passcode { get; }

        public bool RememberMe { get; }

        public static OobResult ContinueWithPasscode(string passcode, bool rememberMe)
        {
            return new OobResult(false, passcode, rememberMe);
        }

        public static OobResult WaitForApproval(bool rememberMe)
        {
            return new OobResult(true, string.Empty, rememberMe);
        }
    }
}
