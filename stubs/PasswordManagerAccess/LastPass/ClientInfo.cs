// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.LastPass
{
    /// <summary>
    /// Who signs in: the kind of client, the token of a trusted device and its description.
    /// </summary>
    public class ClientInfo
    {
        public ClientInfo(Platform platform, string id, string description)
        {
            this.Platform = platform;
            this.Id = id;
            this.Description = description;
        }

        public Platform Platform { get; }

        public string Id { get; }

        public string Description { get; }
    }
}
