// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
using System.Linq;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.LastPass
{
    /// <summary>
    /// A LastPass account's sites, read from its vault file (Folder/lastpass/&lt;user name&gt;.json).
    /// </summary>
    public class Vault
    {
        private Vault(Account[] accounts)
        {
            this.Accounts = accounts;
        }

        public Account[] Accounts { get; }

        /// <summary>
        /// Signs in as username with the master password. The vault file asks for no second
        /// factor, so ui is not called. Throws BadCredentialsException for an unknown user or a
        /// wrong password.
        /// </summary>
        public static Vault Open(string username, string password, ClientInfo clientInfo, Ui.IUi ui)
        {
            var data = LocalVaultFile.Open("lastpass", username, password);
            var accounts = data.Vaults
                .SelectMany(vault => vault.Items.Select(item => new Account(
                    item.Id,
                    item.Name,
                    item.Secret?.Username,
                    item.Secret?.Password,
                    item.IsFolder ? "http://group" : item.Url,
                    string.IsNullOrEmpty(item.Path) ? "(none)" : item.Path,
                    item.Secret?.Notes)))
                .ToArray();
            return new Vault(accounts);
        }
    }
}
