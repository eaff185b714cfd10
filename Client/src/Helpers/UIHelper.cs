using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Helpers
{
    /// <summary>
    /// Lists the settings pages offer.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// The entries of the data source that other entries may take their credentials from, by
        /// full name.
        /// </summary>
        public static Connection[] GetAvailableCredentials()
        {
            return SortByFullName(ConnectionService.CredentialsAndCredentialDataEntries);
        }

        /// <summary>
        /// The entries of the user's private vault that other entries may take their credentials
        /// from, by full name; none without a private vault.
        /// </summary>
        public static Connection[] GetAvailablePersonalCredentials()
        {
            return PrivateConnectionService.IsSupported ? SortByFullName(PrivateConnectionService.CredentialsAndCredentialDataEntries) : new Connection[0];
        }

        private static Connection[] SortByFullName(Connection[] connections)
        {
            return (connections ?? new Connection[0]).OrderBy(c => c.NameFull, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }
    }
}
