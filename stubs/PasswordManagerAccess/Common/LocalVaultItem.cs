// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (LocalVaultFile), opened with the account's master password.
using Newtonsoft.Json;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// One item of a vault file: its name, place and address in clear, its secret part
    /// (EncryptedData) encrypted; Secret once decrypted.
    /// </summary>
    public class LocalVaultItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The folder of the item, parts separated by backslashes.
        /// </summary>
        public string Path { get; set; }

        public string Url { get; set; }

        public bool IsFolder { get; set; }

        public bool IsDeleted { get; set; }

        public string EncryptedData { get; set; }

        [JsonIgnore]
        public LocalVaultSecret Secret { get; set; }
    }
}
