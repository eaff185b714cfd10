// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (Common/LocalVaultFile), opened with the account's master password.
namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// A device of the user's Duo two-factor account.
    /// </summary>
    public class DuoDevice
    {
        public DuoDevice(string id, string name, DuoFactor[] factors)
        {
            this.Id = id;
            this.Name = name;
            this.Factors = factors;
        }

        public string Id { get; }

        public string Name { get; }

        public DuoFactor[] Factors { get; }
    }
}
