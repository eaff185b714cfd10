using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Services;
using Daldevel.RemoteDesktopManager.Kernel.Services.Models;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The dialogs of the credential resolvers: passwords, and the pickers of the items of
    /// outside vaults.
    /// </summary>
    public partial class UIService
    {
        /// <summary>
        /// Waits the milliseconds on the calling thread (inside a ShowWaitProgress action).
        /// </summary>
        public static void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Asks a password under the title; null when the user cancels (and without a user
        /// interface).
        /// </summary>
        public static string ShowLoginPassword(string title, Daldevel.Drawing.Image image = null)
        {
            return ServiceLocator.TryGet<IUIService>()?.ShowLoginPassword(title, image);
        }

        /// <summary>
        /// Asks a password under the title and image (a resolver's own dialog).
        /// </summary>
        public string ShowLoginPassword(string title, Core.Graphics.IImage image)
        {
            return ShowLoginPassword(title, image as Daldevel.Drawing.Image);
        }

        /// <summary>
        /// The 1Password settings of the user's account; true once they are saved.
        /// </summary>
        public bool ShowOnePasswordMyAccountSettings()
        {
            return Service.ShowOnePasswordMyAccountSettings();
        }

        /// <summary>
        /// Lets the user pick one of the texts; its index, or -1 when the user cancels or there
        /// is no user interface.
        /// </summary>
        public static int ShowSelectListItem(string title, string[] items)
        {
            var service = ServiceLocator.TryGet<IUIService>();
            return service == null ? -1 : service.ShowSelectListItem(title, items ?? new string[0]);
        }

        /// <summary>
        /// Lets the user pick a secret of the key vault at url, signed in with the application's
        /// client ID and secret; a vault that can't be listed is reported and counts as a cancel.
        /// </summary>
        public static ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientID, string clientSecret)
        {
            var client = AzureKeyVaultManager.CreateClient(clientID, clientSecret);
            var (items, errorMessage) = System.Threading.Tasks.Task.Run(async () => await AzureKeyVaultManager.ListSecrets(url, client)).Result;
            if (items == null)
            {
                LogManager.LogError(errorMessage);
                ShowErrorMessage(errorMessage, false);
                return new SelectAzureKeyVaultResult(true, client, null);
            }

            var ordered = items.OrderBy(i => i.Identifier?.Name).ToArray();
            var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_AzureKeyVault, ordered.Select(i => i.Identifier?.Name ?? i.Id).ToArray());
            return index < 0 ? new SelectAzureKeyVaultResult(true, client, null) : new SelectAzureKeyVaultResult(false, client, ordered[index]);
        }

        /// <summary>
        /// Lets the user pick an item of the Bitwarden vault (BitwardenService must be signed in).
        /// </summary>
        public static ISelectBitwardenPasswordEntryResult ShowSelectBitwardenEntry(string email, string password, string url)
        {
            if (!BitwardenService.IsInitialized && !BitwardenService.Initialize(email, password, url))
            {
                return new SelectBitwardenPasswordEntryResult(true, null);
            }

            var accounts = BitwardenService.Accounts.OrderBy(a => a.Folder).ThenBy(a => a.Name).ToArray();
            var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_Bitwarden, accounts.Select(a => string.IsNullOrEmpty(a.Folder) ? a.Name : a.Folder + "\\" + a.Name).ToArray());
            return index < 0 ? new SelectBitwardenPasswordEntryResult(true, null) : new SelectBitwardenPasswordEntryResult(false, accounts[index]);
        }

        /// <summary>
        /// Lets the user pick an entry of the hub vault at url, opened for the credential entry
        /// credentialID (DaldevelHubService.ConnectToHub); a cancel without a user interface.
        /// </summary>
        public static SelectDaldevelHubEntryResult ShowSelectDaldevelHubEntry(Daldevel.Hub.Interoperability.Entities.HubVault vault, string url, string credentialID)
        {
            var service = ServiceLocator.TryGet<IUIService>();
            if (service == null || !Guid.TryParse(credentialID, out var id) || !Business.DataSources.RDMO.Clients.RDMOWebApiClientRegistry.Has(id))
            {
                return new SelectDaldevelHubEntryResult(true, null);
            }

            var email = Business.DataSources.RDMO.Clients.RDMOWebApiClientRegistry.Get(id).Email;
            if (!Business.DataSources.Hub.HubInstanceRegistry.Has(url, email))
            {
                return new SelectDaldevelHubEntryResult(true, null);
            }

            return service.ShowSelectDaldevelHubEntry(Business.DataSources.Hub.HubInstanceRegistry.Get(url, email), vault);
        }

        /// <summary>
        /// Lets the user pick an item of a local 1Password keychain.
        /// </summary>
        public static SelectOnePasswordEntryResult ShowSelectOnePasswordEntry(string database, OnePasswordManagement.Keychain keychain)
        {
            var items = keychain.Items.Where(i => !i.IsFolder && !i.IsDeleted).OrderBy(i => i.Title).ToArray();
            var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_OnePassword, items.Select(i => i.Title).ToArray());
            return index < 0 ? new SelectOnePasswordEntryResult(true, null) : new SelectOnePasswordEntryResult(false, items[index].Id);
        }

        /// <summary>
        /// Lets the user pick an item of the 1Password account's vaults.
        /// </summary>
        public static SelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.Vault[] vaults)
        {
            var service = ServiceLocator.TryGet<IUIService>();
            return service == null ? new SelectOnePasswordWebEntryResult(true, null) : service.ShowSelectOnePasswordWebEntry(vaults);
        }

        /// <summary>
        /// Lets the user pick a site of the credential's LastPass vault.
        /// </summary>
        public static SelectLastPassEntryResult ShowSelectLastPassEntry(CredentialsConnection credentialConnection)
        {
            var service = ServiceLocator.TryGet<IUIService>();
            return service == null ? new SelectLastPassEntryResult(true, null) : service.ShowSelectLastPassEntry(credentialConnection);
        }

        /// <summary>
        /// Lets the user pick one account of a password list (user and description shown).
        /// </summary>
        public static SelectPasswordListEntryResult ShowSelectPasswordListEntry(IEnumerable<PasswordListItem> list)
        {
            var items = list.ToArray();
            var texts = items.Select(i => string.IsNullOrEmpty(i.Description) ? i.User : i.User + " (" + i.Description + ")").ToArray();
            var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_PasswordList, texts);
            return index < 0 ? new SelectPasswordListEntryResult(true, null) : new SelectPasswordListEntryResult(false, items[index]);
        }

        /// <summary>
        /// Lets the user pick a password of the credential's Passwordstate list; its ID, or -1.
        /// With showErrors, a server that can't be read is reported, else only logged.
        /// </summary>
        public static int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credential, bool showErrors)
        {
            try
            {
                using (var reader = new PasswordstateReader(credential))
                {
                    var passwords = reader.GetPasswords();
                    var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_Passwordstate, passwords.Select(p => p.Title + " (" + p.Username + ")").ToArray());
                    return index < 0 ? -1 : passwords[index].PasswordID;
                }
            }
            catch (Exception exception)
            {
                ReportPasswordstateError(exception, showErrors);
                return -1;
            }
        }

        /// <summary>
        /// Lets the user pick one of the Passwordstate server's password lists; its ID, or -1.
        /// </summary>
        public static int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credential, bool showErrors)
        {
            try
            {
                using (var reader = new PasswordstateReader(credential))
                {
                    var lists = reader.GetPasswordLists();
                    var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_Passwordstate, lists.Select(l => l.Value).ToArray());
                    return index < 0 ? -1 : lists[index].Key;
                }
            }
            catch (Exception exception)
            {
                ReportPasswordstateError(exception, showErrors);
                return -1;
            }
        }

        /// <summary>
        /// Lets the user pick a record of the credential's Password Safe database (its master
        /// password asked first).
        /// </summary>
        public static SelectPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credential)
        {
            using (var reader = new PasswordSafeReader(VariableManager.ExpandVariables(credential.PasswordSafeDatabase)))
            {
                var titles = reader.GetTitles();
                var index = ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_PasswordSafe, titles.Select(t => t.Value).ToArray());
                if (index < 0)
                {
                    return new SelectPasswordSafeEntryResult(true, null, null, null);
                }

                var uuid = titles[index].Key;
                return new SelectPasswordSafeEntryResult(false, uuid, reader.GetUserName(uuid), reader.GetPassword(uuid));
            }
        }

        /// <summary>
        /// Runs the action while the text shows that the program is busy; without a user
        /// interface it just runs.
        /// </summary>
        public static void ShowWaitProgress(string text, Action action)
        {
            var service = ServiceLocator.TryGet<IUIService>();
            if (service == null)
            {
                action();
                return;
            }

            service.ShowWaitProgress(text, action);
        }

        /// <summary>
        /// Runs the action as ShowWaitProgress(text, action) does; the action tells the steps it
        /// has done out of maximum through its WaitProgress. completed, if any, runs after it.
        /// </summary>
        public static void ShowWaitProgress(string text, int maximum, Action<WaitProgress> action, Action completed)
        {
            ShowWaitProgress(text, () => action(new WaitProgress(text, maximum)));
            completed?.Invoke();
        }

        /// <summary>
        /// A warning; with logError it is also written to the log.
        /// </summary>
        public static void ShowWarningMessage(string message, bool logError = false)
        {
            if (logError)
            {
                LogManager.LogError(message);
            }

            Service.ShowValidationMessage(message);
        }

        private static void ReportPasswordstateError(Exception exception, bool showErrors)
        {
            LogManager.LogError(exception);
            if (showErrors)
            {
                ShowErrorMessage(MsgResources.UnableToConnectToPasswordstateServerPleaseVerifySettingsAndTryAgain, false);
            }
        }
    }
}
