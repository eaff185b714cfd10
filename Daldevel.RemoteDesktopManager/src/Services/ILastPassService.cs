/*
 * Declares a service built on PasswordManagerAccess.LastPass Account objects. It is set up from a
 * CredentialsConnection, reports an IsInitialized flag, and lists, selects or fetches accounts.
 */
using Daldevel.RemoteDesktopManager.Business;
using PasswordManagerAccess.LastPass;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ILastPassService : IService
    {
        bool IsInitialized { get; }

        IEnumerable<Account> AccountList();

        void Init(CredentialsConnection credentialsConnection);

        Account SelectLastPassEntry(CredentialsConnection credentialConnection);

        /// <summary>
        /// Follows the Try pattern: it returns a bool and hands the Account back through an out
        /// parameter.
        /// </summary>
        bool TryGetItem(string accountId, out Account account);
    }
}
