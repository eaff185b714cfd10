// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
using System;
using System.Linq;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.OnePassword
{
    /// <summary>
    /// Signs in to a 1Password account and reads its vaults. The account is the vault file
    /// Folder/onepassword/&lt;user name&gt;@&lt;domain&gt;.json, opened with the account key and
    /// the master password together ("&lt;account key&gt;:&lt;password&gt;"), as both are needed to
    /// sign in.
    /// </summary>
    public static class Client
    {
        /// <summary>
        /// A new device ID: 26 lower-case letters and digits.
        /// </summary>
        public static string GenerateRandomUuid()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[26];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        /// <summary>
        /// The vaults of the account on the domain (e.g. my.1password.com, or a server's address).
        /// Throws BadCredentialsException for an unknown account or wrong keys.
        /// </summary>
        public static Vault[] OpenAllVaults(string username, string password, string accountKey, string uuid, string domain)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                throw new ArgumentException("No device ID.", nameof(uuid));
            }

            var host = (domain ?? string.Empty).Trim();
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri))
            {
                host = uri.Host;
            }

            var data = LocalVaultFile.Open("onepassword", username + "@" + host, accountKey + ":" + password);
            return data.Vaults.Select(vault => new Vault(
                vault.Id,
                vault.Name,
                vault.Items.Where(item => !item.IsFolder && !item.IsDeleted).Select(item => new Account(
                    item.Id,
                    item.Name,
                    item.Secret?.Username,
                    item.Secret?.Password,
                    item.Url,
                    item.Secret?.Notes,
                    item.Secret?.Fields?.Select(field => new Field(field.Key, field.Value)).ToArray())).ToArray())).ToArray();
        }
    }
}
