// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// The Duo device and factor the user chose, and whether the device is remembered.
    /// </summary>
    public class DuoChoice
    {
        public DuoChoice(DuoDevice device, DuoFactor factor, bool rememberMe)
        {
            this.Device = device;
            this.Factor = factor;
            this.RememberMe = rememberMe;
        }

        public DuoDevice Device { get; }

        public DuoFactor Factor { get; }

        public bool RememberMe { get; }
    }
}
