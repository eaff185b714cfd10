using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess.LastPass;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// LastPass vault access, through the registered ILastPassService.
    /// </summary>
    public static class LastPassService
    {
        public static bool IsInitialized => Service.IsInitialized;

        private static ILastPassService Service => ServiceLocator.Get<ILastPassService>();

        /// <summary>
        /// The sites of the vault opened by Init; null before.
        /// </summary>
        public static IEnumerable<Account> AccountList()
        {
            return Service.AccountList();
        }

        /// <summary>
        /// Opens the vault of the credential's LastPass account.
        /// </summary>
        public static void Init(CredentialsConnection credentialsConnection)
        {
            Service.Init(credentialsConnection);
        }

        public static Account SelectLastPassEntry(CredentialsConnection credentialConnection)
        {
            return Service.SelectLastPassEntry(credentialConnection);
        }

        public static bool TryGetItem(string accountId, out Account account)
        {
            return Service.TryGetItem(accountId, out account);
        }
    }
}
