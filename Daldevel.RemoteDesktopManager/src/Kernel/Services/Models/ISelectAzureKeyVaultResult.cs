using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;

namespace Daldevel.RemoteDesktopManager.Kernel.Services.Models
{
    /// <summary>
    /// The secret of a key vault the user picked (with the client signed in to the vault), or a
    /// cancel.
    /// </summary>
    public interface ISelectAzureKeyVaultResult
    {
        bool Canceled { get; }

        KeyVaultClient Client { get; }

        SecretItem SelectedItem { get; }
    }
}
