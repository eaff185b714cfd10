using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// Opens local 1Password keychains (a folder, with its master password) and signs in to
    /// 1Password accounts, keeping the vaults of the last account signed in.
    /// </summary>
    public class DefaultOnePasswordService : IOnePasswordService
    {
        public Vault[] Vaults { get; private set; } = new Vault[0];

        /// <summary>
        /// Opens the keychain, asking its master password; null when the user cancels.
        /// </summary>
        public Keychain GetKeyChain(string databaseName)
        {
            var password = UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, ImageResources.CredentialOnePasswordLarge);
            return string.IsNullOrEmpty(password) ? null : this.GetKeyChain(databaseName, password);
        }

        public Keychain GetKeyChain(string databaseName, string password)
        {
            return new Keychain(VariableManager.ExpandVariables(databaseName), password);
        }

        /// <summary>
        /// The credential's keychain, with its saved master password or, when it asks each
        /// time, the one the user gives.
        /// </summary>
        public Keychain GetKeyChain(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection.OnePasswordAlwaysPromptForPassword || string.IsNullOrEmpty(credentialsConnection.OnePasswordDatabasePassword))
            {
                return this.GetKeyChain(credentialsConnection.OnePasswordDatabase);
            }

            return this.GetKeyChain(credentialsConnection.OnePasswordDatabase, credentialsConnection.OnePasswordDatabasePassword);
        }

        public bool Initialize(string username, string password, string accountKey, string uuid, string url)
        {
            try
            {
                this.Vaults = Client.OpenAllVaults(username, password, accountKey, uuid, url);
                return true;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception);
                this.Vaults = new Vault[0];
                return false;
            }
        }

        public bool Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint)
        {
            return this.Initialize(username, password, accountKey, uuid, GetDomain(webEndpoint));
        }

        /// <summary>
        /// Lets the user pick an item of the credential's keychain; null when the keychain can't
        /// be opened or the user cancels.
        /// </summary>
        public KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection)
        {
            var keychain = this.GetKeyChain(credentialConnection);
            if (keychain == null)
            {
                return null;
            }

            var result = UIService.ShowSelectOnePasswordEntry(credentialConnection.OnePasswordDatabase, keychain);
            return !result.Canceled && keychain.TryGetItem(result.UuId, out var item) ? item : null;
        }

        private static string GetDomain(OnePasswordWebEndpoint webEndpoint)
        {
            switch (webEndpoint)
            {
                case OnePasswordWebEndpoint.Ca:
                    return "my.1password.ca";
                case OnePasswordWebEndpoint.Eu:
                    return "my.1password.eu";
                default:
                    return "my.1password.com";
            }
        }
    }
}
