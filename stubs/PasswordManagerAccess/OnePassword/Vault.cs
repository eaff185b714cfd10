// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.OnePassword
{
    /// <summary>
    /// A vault of a 1Password account and its login items.
    /// </summary>
    public class Vault
    {
        public Vault(string id, string name, Account[] accounts)
        {
            this.Id = id;
            this.Name = name;
            this.Accounts = accounts ?? new Account[0];
        }

        public string Id { get; }

        public string Name { get; }

        public Account[] Accounts { get; }
    }
}
