// Stand-in for the OnePasswordManagement library (reading a local 1Password keychain), which can't
// be had here. A keychain is a folder holding keychain.json, a vault file in the format of the
// PasswordManagerAccess stand-in (stubs/PasswordManagerAccess/Common/LocalVaultFile).
using System;
using System.IO;
using System.Linq;
using PasswordManagerAccess.Common;

namespace OnePasswordManagement
{
    /// <summary>
    /// A local 1Password keychain, opened with its master password; its items are decrypted one
    /// by one when read (KeychainItem.FindUsername/FindPassword).
    /// </summary>
    public class Keychain
    {
        private readonly LocalVaultData data;

        /// <summary>
        /// Opens the keychain folder. ArgumentException (parameter "folder") when the folder or
        /// its keychain.json is missing.
        /// </summary>
        public Keychain(string folder, string password)
        {
            var file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "keychain.json");
            if (file == null || !File.Exists(file))
            {
                throw new ArgumentException("The keychain folder does not exist or holds no keychain.", nameof(folder));
            }

            this.Folder = folder;
            this.data = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalVaultData>(File.ReadAllText(file));
            this.Items = this.data.Vaults.SelectMany(vault => vault.Items).Select(item => new KeychainItem(this.data, item, password)).ToArray();
        }

        public string Folder { get; }

        public KeychainItem[] Items { get; }

        /// <summary>
        /// The item with this ID; false when there is none.
        /// </summary>
        public bool TryGetItem(string id, out KeychainItem item)
        {
            item = this.Items.FirstOrDefault(i => string.Equals(i.Id, id, StringComparison.OrdinalIgnoreCase));
            return item != null;
        }
    }
}
