// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// The state of a Duo confirmation, as reported while waiting for it.
    /// </summary>
    public enum DuoStatus
    {
        Success,
        Error,
        Info,
    }
}
