// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (LocalVaultFile), opened with the account's master password.
using System.Collections.Generic;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// The encrypted part of a vault item.
    /// </summary>
    public class LocalVaultSecret
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Custom fields, by name.
        /// </summary>
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
    }
}
