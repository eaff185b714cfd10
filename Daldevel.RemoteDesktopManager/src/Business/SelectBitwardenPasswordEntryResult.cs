/*
 * An immutable answer from an account picker: whether the user cancelled, and which account was
 * chosen. Both are fixed by the constructor.
 */
using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SelectBitwardenPasswordEntryResult : ISelectBitwardenPasswordEntryResult
    {
        public SelectBitwardenPasswordEntryResult(bool cancelled, Account selectedAccount)
        {
            this.Cancelled = cancelled;
            this.SelectedAccount = selectedAccount;
        }

        public bool Cancelled { get; }

        public Account SelectedAccount { get; }
    }
}
