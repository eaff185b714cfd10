/*
 * Carries the outcome of picking a secret from Azure Key Vault: the cancel flag, the
 * KeyVaultClient used and the chosen SecretItem, all set once in the constructor and read-only
 * after.
 */
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;

namespace Daldevel.RemoteDesktopManager.Kernel.Services.Models
{
    public class SelectAzureKeyVaultResult : ISelectAzureKeyVaultResult
    {
        public SelectAzureKeyVaultResult(bool canceled, KeyVaultClient client, SecretItem selectedItem)
        {
            this.Canceled = canceled;
            this.Client = client;
            this.SelectedItem = selectedItem;
        }

        public bool Canceled { get; }

        public KeyVaultClient Client { get; }

        public SecretItem SelectedItem { get; }
    }
}
