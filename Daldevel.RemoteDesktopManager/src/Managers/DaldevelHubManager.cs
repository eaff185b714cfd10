using System;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Signing in to reach hubs, and reading their entries.
    /// </summary>
    public static class DaldevelHubManager
    {
        /// <summary>
        /// The entries of a vault of the hub; null after telling the user when the hub refuses.
        /// </summary>
        public static HubEntry[] GetEntries(HubInstance instance, Guid vaultID)
        {
            var result = instance.GetEntries(vaultID);
            if (result.Success)
            {
                return result.Data ?? new HubEntry[0];
            }

            UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, result.DetailedMessage ?? result.Message));
            return null;
        }

        /// <summary>
        /// Signs the client in with the user's account of the options (its application password,
        /// a saved session, else the sign-in pages): true when the online service accepted it.
        /// </summary>
        public static bool Login(RDMOWebApiClient client)
        {
            if (client == null)
            {
                return false;
            }

            if (client.IsLogged)
            {
                return true;
            }

            try
            {
                client.Login(OptionManager.Options.DaldevelAccountUsername, null, false, UIResources.lblApplication);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return client.IsLogged;
        }
    }
}
