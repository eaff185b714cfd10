using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess.LastPass;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// LastPass vaults through LastPassManager: sign-in (the master password saved or asked,
    /// the trusted device's token), the sites of the vault, and picking one.
    /// </summary>
    public class DefaultLastPassService : ILastPassService
    {
        public bool IsInitialized => LastPassManager.IsInitialized;

        public IEnumerable<Account> AccountList() => LastPassManager.AccountList();

        public void Init(CredentialsConnection credentialsConnection) => LastPassManager.Init(credentialsConnection);

        public Account SelectLastPassEntry(CredentialsConnection credentialConnection) => LastPassManager.SelectLastPassEntry(credentialConnection);

        public bool TryGetItem(string accountId, out Account account) => LastPassManager.TryGetItem(accountId, out account);
    }
}
