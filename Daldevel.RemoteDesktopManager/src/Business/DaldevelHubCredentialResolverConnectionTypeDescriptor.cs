/*
 * Describes the Hub credential type in the password-manager category, which can also be found by
 * the keyword "hub". BrowseDynamicValue connects to the Hub server with the entry's master key and
 * looks up the web API client registered under the credential entry's ID. It then loads the
 * configured vault and lets the user choose an entry, whose ID and name become the dynamic value
 * and its description. Every failure along the way, whether thrown or returned, ends in an
 * unsuccessful result. The constructor turns off copying credentials for this type.
 */
using Core;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources.Hub;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Host.Services;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DaldevelHubCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public override CredentialCategory Category { get => CredentialCategory.PasswordManagers; }

        public override string[] Keywords => new[] { "hub" };

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Unlike the Azure Key Vault and Bitwarden browse methods, this one reads values from
            // the entry as given, with no variable replacement.
            var hubConnection = credentials.Credentials;
            try
            {
                string url = hubConnection.DaldevelHubServer;
                string masterKey = hubConnection.DaldevelHubMasterKey;

                // A false return ends the browse before any registry lookup is made.
                if(!DaldevelHubService.ConnectToHub(url, masterKey, credentials.ID))
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }

                // The web API client is looked up by the credential entry ID used for the
                // connection above.
                var rdmCredentials = RDMOWebApiClientRegistry.Get(credentials.ID);
                // Guid.Parse throws on a malformed vault ID; that exception, like any other in
                // this block, is caught below.
                HubVault vault = HubInstanceRegistry.Get(url, rdmCredentials.Email).GetVault(Guid.Parse(hubConnection.DaldevelHubVaultID)).Data;

                if(vault == null)
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }


                var result = UIService.ShowSelectDaldevelHubEntry(vault, url, credentials.ID.ToString());
                if (result.Canceled || result.SelectedEntry == null)
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }

                HubEntry entry = result.SelectedEntry;
                // Interpolation turns the entry's name and ID into plain text, and a null name
                // becomes an empty string.
                string passwordName = $"{entry.Name}";
                string passwordStringValue = $"{entry.ID}";
                return new CredentialDynamicParameterBrowseResult(true, passwordStringValue, passwordName);
            }
            catch (Exception exception)
            {
                // Exceptions are logged only at debug level and are not shown to the user; control
                // falls through to the unsuccessful result.
                LogManager.LogDebug(exception);
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialDaldevelHubResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.DaldevelHub &&
                connection.Credentials.DaldevelHubAlwaysPromptWithList;
        }

        public DaldevelHubCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_DaldevelHub, CredentialResolverConnectionType.DaldevelHub, SvgNames.Hub)
        {
            this.SupportCopyCredentials = false;
        }
    }
}
