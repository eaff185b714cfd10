// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (LocalVaultFile), opened with the account's master password.
using System.Collections.Generic;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// The contents of a vault file (see LocalVaultFile).
    /// </summary>
    public class LocalVaultData
    {
        public string Salt { get; set; }

        public string Check { get; set; }

        public List<LocalVault> Vaults { get; set; } = new List<LocalVault>();
    }
}
