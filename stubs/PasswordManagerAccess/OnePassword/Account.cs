// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.OnePassword
{
    /// <summary>
    /// A login item of a 1Password vault.
    /// </summary>
    public class Account
    {
        public Account(string id, string name, string username, string password, string url, string note, Field[] fields)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.MainUrl = url;
            this.Note = note;
            this.Fields = fields ?? new Field[0];
        }

        public string Id { get; }

        public string Name { get; }

        public string Username { get; }

        public string Password { get; }

        public string MainUrl { get; }

        public string Note { get; }

        public Field[] Fields { get; }
    }
}
