using System;
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The Bitwarden account signed in last (Initialize) and its items.
    /// </summary>
    public static class BitwardenService
    {
        private static Vault vault;

        private static string signedIn;

        /// <summary>
        /// The items of the account signed in; empty before Initialize.
        /// </summary>
        public static Account[] Accounts => vault?.Accounts ?? new Account[0];

        public static bool IsInitialized => vault != null;

        /// <summary>
        /// Signs in to the account (on the server at customUrl, empty for the service's own);
        /// the account already signed in with the same values is kept. False when it can't.
        /// </summary>
        public static bool Initialize(string email, string password, string customUrl)
        {
            var key = email + "\n" + password + "\n" + customUrl;
            if (vault != null && signedIn == key)
            {
                return true;
            }

            try
            {
                vault = Vault.Open(email, password, customUrl);
                signedIn = key;
                return true;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception);
                vault = null;
                signedIn = null;
                return false;
            }
        }
    }
}
