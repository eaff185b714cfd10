// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.LastPass
{
    /// <summary>
    /// A site of a LastPass vault. Path is its folder ("(none)" for none); an item whose Url is
    /// "http://group" stands for a folder.
    /// </summary>
    public class Account
    {
        public Account(string id, string name, string username, string password, string url, string path, string notes)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.Url = url;
            this.Path = path;
            this.Notes = notes;
        }

        public string Id { get; }

        public string Name { get; }

        public string Username { get; }

        public string Password { get; }

        public string Url { get; }

        public string Path { get; }

        public string Notes { get; }
    }
}
