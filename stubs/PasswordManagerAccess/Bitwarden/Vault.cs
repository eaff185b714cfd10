// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
using System.Linq;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.Bitwarden
{
    /// <summary>
    /// A Bitwarden account's login items, read from its vault file
    /// (Folder/bitwarden/&lt;email&gt;.json; with a server of its own,
    /// Folder/bitwarden/&lt;email&gt;@&lt;server host&gt;.json).
    /// </summary>
    public class Vault
    {
        private Vault(Account[] accounts)
        {
            this.Accounts = accounts;
        }

        public Account[] Accounts { get; }

        /// <summary>
        /// Signs in with the email and master password, on the server at baseUrl (empty for the
        /// service's own). Throws BadCredentialsException for an unknown account or a wrong
        /// password.
        /// </summary>
        public static Vault Open(string email, string password, string baseUrl)
        {
            var account = email;
            if (!string.IsNullOrEmpty(baseUrl))
            {
                account += "@" + (System.Uri.TryCreate(baseUrl, System.UriKind.Absolute, out var uri) ? uri.Host : baseUrl);
            }

            var data = LocalVaultFile.Open("bitwarden", account, password);
            return new Vault(data.Vaults
                .SelectMany(vault => vault.Items.Where(item => !item.IsFolder && !item.IsDeleted).Select(item => new Account(
                    item.Id, item.Name, item.Secret?.Username, item.Secret?.Password, item.Url, item.Secret?.Notes, item.Path)))
                .ToArray());
        }
    }
}
