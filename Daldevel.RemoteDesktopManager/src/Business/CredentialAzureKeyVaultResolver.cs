/*
 * Resolves credentials from an Azure key vault secret. Execute first picks the client ID, secret
 * and vault URL, either the credential's or the user's data-source settings, and builds a client.
 * It then settles which secret to read: the stored identifier, possibly set beforehand by
 * InjectDynamicValue from the entry's dynamic value, or one the user picks from a list. It fetches
 * the secret synchronously and fills Password, plus UserName and Domain from the secret's tags.
 * Prompts happen only in External mode; otherwise a needed prompt makes Execute return false.
 */
using System.Linq;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads a secret of an Azure key vault as the password (the secret's tags UserName and
    /// Domain, when it has them, give the others): the secret the credential names, the one the
    /// entry chose (its dynamic value), or, with AzureKeyVaultAlwaysPromptWithList, one the user
    /// picks. The application signs in with the credential's client ID and secret, or the
    /// user's own (AzureKeyVaultUseMyAccountSettings).
    /// </summary>
    public class CredentialAzureKeyVaultResolver : CredentialResolver
    {
        public CredentialAzureKeyVaultResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The resolver's own credential wins; the connection's is used only when none was
            // given.
            var credential = this.credentialsConnection ?? credConnection.Credentials;
            string clientID = credential.AzureKeyVaultClientID;
            string clientSecret = credential.AzureKeyVaultClientSecret;
            string url = credential.AzureKeyVaultURL;
            if (credential.AzureKeyVaultUseMyAccountSettings)
            {
                // If any of the three user settings is empty, External mode shows the settings
                // dialog and goes on only when it returns true; any other mode fails at once.
                if ((string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID) || string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret) || string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultUrl))
                    && (this.CredentialResolveMode != CredentialResolveMode.External || !UIService.ShowAzureKeyVaultMyAccountSettings()))
                {
                    return false;
                }

                clientID = DataSourceService.UserSettings.AzureKeyVaultClientID;
                clientSecret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
                url = DataSourceService.UserSettings.AzureKeyVaultUrl;
            }

            var secretIdentifier = credential.AzureKeyVaultSecretIdentifier;
            // Built before the prompt because the list dialog hands back its own client, which
            // then replaces this one.
            var client = AzureKeyVaultManager.CreateClient(clientID, clientSecret);
            if (string.IsNullOrEmpty(secretIdentifier) && credential.AzureKeyVaultAlwaysPromptWithList)
            {
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                var selection = UIService.ShowSelectAzureKeyVaultEntry(url, clientID, clientSecret);
                if (selection.Canceled || selection.SelectedItem == null)
                {
                    // Cancelling the list aborts the whole connection through the exception
                    // instead of returning false.
                    throw new UserCancelConnectionException();
                }

                secretIdentifier = selection.SelectedItem.Id;
                client = selection.Client;
            }

            if (string.IsNullOrEmpty(secretIdentifier))
            {
                this.ShowErrorMessage(MsgResources.CredentialNotFound);
                return false;
            }

            // The async retrieval runs on a pool thread and Result blocks until it ends, which
            // keeps Execute synchronous. A null entry comes with a message, which is logged before
            // the user sees a generic error.
            var (entry, errorMessage) = Task.Run(async () => await AzureKeyVaultManager.RetrieveSecret(secretIdentifier, client)).Result;
            if (entry == null)
            {
                LogManager.LogError(errorMessage);
                this.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_AzureKeyVault));
                return false;
            }

            this.Password = entry.Value;
            if (entry.Tags != null)
            {
                // Tag keys are matched exactly; a missing tag sets the field to null.
                this.UserName = entry.Tags.Where(t => t.Key == "UserName").Select(t => t.Value).FirstOrDefault();
                this.Domain = entry.Tags.Where(t => t.Key == "Domain").Select(t => t.Value).FirstOrDefault();
            }

            return true;
        }

        /// <summary>
        /// True only when the user will be asked for a secret: the entry has no dynamic value, list
        /// prompting is on, and no identifier is stored.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            return string.IsNullOrEmpty(connection.CredentialDynamicValue) && this.credentialsConnection.AzureKeyVaultAlwaysPromptWithList && string.IsNullOrEmpty(this.credentialsConnection.AzureKeyVaultSecretIdentifier);
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = this.GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            credentialConnection.AzureKeyVaultSecretIdentifier = value;
        }
    }
}
