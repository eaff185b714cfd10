using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The item of a 1Password account the user picked, or a cancel.
    /// </summary>
    public class SelectOnePasswordWebEntryResult
    {
        public SelectOnePasswordWebEntryResult(bool canceled, Account account)
        {
            this.Canceled = canceled;
            this.Account = account;
        }

        public Account Account { get; }

        public bool Canceled { get; }
    }
}
