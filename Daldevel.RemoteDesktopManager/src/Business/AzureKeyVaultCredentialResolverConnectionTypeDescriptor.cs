/*
 * Describes the Azure Key Vault credential type, grouped under password managers.
 * BrowseDynamicValue lets the user pick a secret when an entry is set to always prompt with a
 * list. It resolves variables in the credential entry and takes the client ID, secret and vault
 * URL either from the user's own account settings or from the entry. It then shows a selection
 * dialog, fetches the chosen secret and returns its base identifier and name.
 * SupportCredentialDynamicValue gates that path, and CreateResolver supplies the resolver used for
 * ordinary resolution.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Services.Models;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Microsoft.Azure.KeyVault.Models;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureKeyVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category { get => CredentialCategory.PasswordManagers; }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // The entry is serialized, its variables are replaced in the text, and the result is
            // deserialized back into the local parameter, so the fields read below hold resolved
            // values.
            credentials = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials), true);

            string clientID;
            string clientSecret;
            string url;

            if (credentials.Credentials.AzureKeyVaultUseMyAccountSettings)
            {
                // If any of the three account settings is empty, the settings dialog is shown;
                // declining it ends the browse as unsuccessful.
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID) ||
                    string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret) ||
                    string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultUrl))
                {
                    if (!UIService.ShowAzureKeyVaultMyAccountSettings())
                    {
                        return new CredentialDynamicParameterBrowseResult(false);
                    }
                }

                // These are read after the dialog, so values just entered there are used.
                clientID = DataSourceService.UserSettings.AzureKeyVaultClientID;
                clientSecret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
                url = DataSourceService.UserSettings.AzureKeyVaultUrl;
            }
            else
            {
                clientID = credentials.Credentials.AzureKeyVaultClientID;
                clientSecret = credentials.Credentials.AzureKeyVaultClientSecret;
                url = credentials.Credentials.AzureKeyVaultURL;
            }

            ISelectAzureKeyVaultResult result = UIService.ShowSelectAzureKeyVaultEntry(url, clientID, clientSecret);

            if (result.Canceled || result.SelectedItem == null)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            // Runs the asynchronous retrieval on a task and blocks until it returns the entry and
            // an error message.
            var (entry, errorMessage) = Task.Run(async () => await AzureKeyVaultManager.RetrieveSecret(result.SelectedItem.Id, result.Client)).Result;

            // A non-empty message is logged and shown to the user before returning.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                LogManager.LogError(errorMessage);
                UIService.ShowErrorMessage(errorMessage, false);
                return null;
            }

            return new CredentialDynamicParameterBrowseResult(true, entry.SecretIdentifier.BaseIdentifier, entry.SecretIdentifier.Name);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialAzureKeyVaultResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // True only when the entry's credential type is Azure Key Vault and the entry is set
            // to always prompt with a list.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.AzureKeyVault &&
                connection.Credentials.AzureKeyVaultAlwaysPromptWithList;
        }

        public AzureKeyVaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_AzureKeyVault, CredentialResolverConnectionType.AzureKeyVault, SvgNames.AzureKeyVault)
        {
        }
    }
}
