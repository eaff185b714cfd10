using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The Bitwarden item the user picked, or a cancel.
    /// </summary>
    public interface ISelectBitwardenPasswordEntryResult
    {
        bool Cancelled { get; }

        Account SelectedAccount { get; }
    }
}
