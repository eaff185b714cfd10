// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.Bitwarden
{
    /// <summary>
    /// A login item of a Bitwarden vault.
    /// </summary>
    public class Account
    {
        public Account(string id, string name, string username, string password, string url, string note, string folder)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.Url = url;
            this.Note = note;
            this.Folder = folder;
        }

        public string Id { get; }

        public string Name { get; }

        public string Username { get; }

        public string Password { get; }

        public string Url { get; }

        public string Note { get; }

        public string Folder { get; }
    }
}
