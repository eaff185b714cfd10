// Stand-in for the OnePasswordManagement library (reading a local 1Password keychain), which can't
// be had here. A keychain is a folder holding keychain.json, a vault file in the format of the
// PasswordManagerAccess stand-in (stubs/PasswordManagerAccess/Common/LocalVaultFile).
using PasswordManagerAccess.Common;

namespace OnePasswordManagement
{
    /// <summary>
    /// An item of a local keychain: its title and kind in clear, its contents encrypted until
    /// FindUsername or FindPassword decrypts them (CryptographicException when the keychain's
    /// password does not open them).
    /// </summary>
    public class KeychainItem
    {
        private readonly LocalVaultData data;

        private readonly LocalVaultItem item;

        private readonly string password;

        internal KeychainItem(LocalVaultData data, LocalVaultItem item, string password)
        {
            this.data = data;
            this.item = item;
            this.password = password;
        }

        public string Id => this.item.Id;

        public string Title => this.item.Name;

        public string EncryptedData => this.item.EncryptedData;

        public bool IsDeleted => this.item.IsDeleted;

        public bool IsFolder => this.item.IsFolder;

        public string FindPassword()
        {
            return LocalVaultFile.DecryptItem(this.data, this.item, this.password).Password;
        }

        public string FindUsername()
        {
            return LocalVaultFile.DecryptItem(this.data, this.item, this.password).Username;
        }
    }
}
