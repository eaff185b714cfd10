// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (LocalVaultFile), opened with the account's master password.
using System.Collections.Generic;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// One vault (or shared folder) of an account's vault file.
    /// </summary>
    public class LocalVault
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<LocalVaultItem> Items { get; set; } = new List<LocalVaultItem>();
    }
}
