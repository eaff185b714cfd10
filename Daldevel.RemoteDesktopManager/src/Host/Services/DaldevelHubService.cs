using System;
using Daldevel.Hub.Interoperability;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Interoperability.Manager;
using Daldevel.RemoteDesktopManager.Business.DataSources.Hub;
using Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Host.Services
{
    /// <summary>
    /// Opens hubs for entries: the user's account signs in to the online service, and the hub is
    /// opened with its master key by that account.
    /// </summary>
    public static class DaldevelHubService
    {
        /// <summary>
        /// Opens the hub at url for the entry of the ID: its signed-in client is kept in
        /// RDMOWebApiClientRegistry under the ID and the hub in HubInstanceRegistry under the
        /// address and the account's e-mail. False, after telling the user, when the account
        /// can't sign in or the hub refuses.
        /// </summary>
        public static bool ConnectToHub(string url, string masterKey, Guid id)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            if (!url.ToLowerInvariant().StartsWith("http"))
            {
                url = "https://" + url;
            }

            RDMOWebApiClient client = RDMOWebApiClientRegistry.Has(id) ? RDMOWebApiClientRegistry.Get(id) : null;
            if (client == null || !client.IsLogged)
            {
                client = RDMOManager.WebProxy as RDMOWebApiClient;
                if (client == null)
                {
                    var wrapper = new RDMOManager.CloudManagerWrapper();
                    client = new RDMOWebApiClient(wrapper) { InitialUserName = OptionManager.Options.DaldevelAccountUsername };
                    wrapper.Client = client;
                }

                if (!DaldevelHubManager.Login(client))
                {
                    return false;
                }

                RDMOWebApiClientRegistry.Register(id, client);
            }

            if (HubInstanceRegistry.Has(url, client.Email))
            {
                return true;
            }

            var parameters = CloudManager.GetLoginParameters();
            var context = new LucidContext(parameters.ClientID, new LucidTokens { AccessToken = client.BearerToken, RefreshToken = client.RefreshToken }, parameters.Authority);
            context.OnUpdateLucidTokens += (sender, tokens) => client.UpdateTokens(tokens);
            try
            {
                HubInstanceRegistry.Register(url, client.Email, HubManager.Connect(url, masterKey, context));
                return true;
            }
            catch (InvalidMasterKeyHubException ex)
            {
                LogManager.LogDebug(ex.DetailedMessage, DebugLevel.Verbose);
                UIService.ShowErrorMessage(MsgResources.AccessDeniedMakeSureYourHostAndMasterKeyAreValid);
            }
            catch (HubException ex)
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, ex.Message + " - " + ex.DetailedMessage));
            }

            return false;
        }
    }
}
