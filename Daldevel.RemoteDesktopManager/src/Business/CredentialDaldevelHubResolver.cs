/*
 * Resolves credentials from an entry of a hub vault. Execute normalizes the server URL, parses the
 * vault ID and connects through DaldevelHubService under the connection ID. It then gets the hub
 * instance for that URL and the email of the client registered for the connection. The entry ID
 * comes from a list prompt, or from DaldevelHubEntryID, which InjectDynamicValue may have filled
 * from the entry's dynamic value. The entry's credential then gives the user name, domain and
 * password, and the entry's name gives the description.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources.Hub;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Host.Services;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads the credentials of an entry of a hub vault: the one the entry chose (its dynamic
    /// value), the one the credential keeps (DaldevelHubEntryID), or, with
    /// DaldevelHubAlwaysPromptWithList, one the user picks. The hub is opened with the
    /// credential's master key by the user's account (DaldevelHubService).
    /// </summary>
    public class CredentialDaldevelHubResolver : CredentialResolver
    {
        public CredentialDaldevelHubResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credential = this.credentialsConnection ?? credConnection.Credentials;
            var url = credential.DaldevelHubServer ?? string.Empty;
            // A server without a scheme gets https prefixed. The check is case-insensitive, and
            // any value starting with http, https included, stays as it is. A null server becomes
            // just the prefix.
            if (!url.ToLowerInvariant().StartsWith("http"))
            {
                url = "https://" + url;
            }

            // A vault ID that is not a GUID, or a failed connection, returns false without an
            // error message.
            if (!Guid.TryParse(credential.DaldevelHubVaultID, out var vaultID) || !DaldevelHubService.ConnectToHub(url, credential.DaldevelHubMasterKey, credConnection.ID))
            {
                return false;
            }

            // The instance is looked up by URL and by the email of the web API client registered
            // under this connection's ID.
            var instance = HubInstanceRegistry.Get(url, RDMOWebApiClientRegistry.Get(credConnection.ID).Email);
            Guid entryID;
            if (string.IsNullOrEmpty(credential.DaldevelHubEntryID) && credential.DaldevelHubAlwaysPromptWithList)
            {
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                var vault = instance.GetVault(vaultID).Data;
                // A vault that cannot be read skips the dialog and is treated like a cancel.
                var selection = vault == null ? null : UIService.ShowSelectDaldevelHubEntry(vault, url, credConnection.ID.ToString());
                if (selection == null || selection.Canceled || selection.SelectedEntry == null)
                {
                    throw new UserCancelConnectionException();
                }

                entryID = selection.SelectedEntry.ID;
            }
            else if (!Guid.TryParse(credential.DaldevelHubEntryID, out entryID))
            {
                // Reached when the stored entry ID is empty, with no list prompt, or is not a
                // GUID.
                this.ShowErrorMessage(MsgResources.CredentialNotFound);
                return false;
            }

            var entry = instance.GetEntry(vaultID, entryID).Data;
            // No entry, or an entry without credentials, also counts as not found.
            if (entry?.Credential == null)
            {
                this.ShowErrorMessage(MsgResources.CredentialNotFound);
                return false;
            }

            this.UserName = entry.Credential.Username;
            this.Domain = entry.Credential.Domain;
            this.Password = entry.Credential.Password;
            this.Description = entry.Name;
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            return string.IsNullOrEmpty(connection.CredentialDynamicValue) && this.credentialsConnection.DaldevelHubAlwaysPromptWithList && string.IsNullOrEmpty(this.credentialsConnection.DaldevelHubEntryID);
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = this.GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            credentialConnection.DaldevelHubEntryID = value;
        }
    }
}
