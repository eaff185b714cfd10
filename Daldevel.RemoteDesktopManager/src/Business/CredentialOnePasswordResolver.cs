/*
 * Resolves a user name, a password and sometimes a domain from 1Password, either through a web
 * account (WebAPI mode) or from a local vault file opened as a keychain. On the web path, Execute
 * signs in through OnePasswordService.Initialize and picks an account from the loaded vaults. On
 * the file path, it opens the keychain, finds an item by UUID (chosen in a dialog or stored on the
 * credential) and reads its user name and password. InjectDynamicValue stores a supplied entry ID
 * and turns off prompting, and HasPromptForCredentials also reports no prompt when a dynamic value
 * is present.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using OnePasswordManagement;
    using Daldevel.Utils;
    using System.Security.Cryptography;
    using System;
    using System.Linq;
    using Core;
    using Daldevel.RemoteDesktopManager.Kernel;

    public class CredentialOnePasswordResolver : CredentialResolver
    {
        public CredentialOnePasswordResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {
            
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credential = credConnection.Credentials;
            // WebAPI mode skips every vault-file check below and returns whatever OpenWeb returns.
            if (credential.OnePasswordMode == OnePasswordModeType.WebAPI)
            {
                return OpenWeb(credential);
            }

            // A file-based vault needs a database path; without one the user is told the vault
            // does not exist.
            if (string.IsNullOrEmpty(credential.OnePasswordDatabase))
            {
                UIService.ShowErrorMessage(MsgResources.TheOnePasswordVaultDoesntExist, false);
                return false;
            }

            // Paths ending in "opvault", compared in lower case, end resolution here with false
            // and no message.
            if (credential.OnePasswordDatabase.ToLowerInvariant().EndsWith("opvault"))
            {
                return false;
            }

            OnePasswordManagement.Keychain keyChain = null;
            string uuid = string.Empty;
            KeychainItem item;

            if (!string.IsNullOrEmpty(credential.OnePasswordDatabase))
            {
                try
                {
                    keyChain = OnePasswordService.GetKeyChain(credential);
                }
                catch (ArgumentException exception)
                {
                    // Only an ArgumentException for the "folder" parameter gets a specific
                    // message. Other ArgumentExceptions fall out of the catch with keyChain still
                    // null, so the null check below returns false.
                    if (exception.ParamName == "folder")
                    {
                        LogManager.LogDebug(exception);
                        ShowMessage(MsgResources.UnableToOpenOnePasswordDataFolder);
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    // Any other failure to open the keychain is only logged at debug level, and
                    // resolution returns false without telling the user.
                    LogManager.LogDebug(exception);
                    return false;
                }
            }

            if (keyChain == null)
            {
                LogManager.LogDebug("Unable to get KeyChain", DebugLevel.High);
                return false;
            }

            uuid = string.Empty;

            // The selection dialog is offered only when prompting is enabled and the resolver runs
            // in External mode; otherwise the UUID stored on the credential is used.
            if (credential.PromptForCredential && this.CredentialResolveMode == CredentialResolveMode.External)
            {
                var result = UIService.ShowSelectOnePasswordEntry(credential.OnePasswordDatabase, keyChain);
                // A cancelled dialog leaves uuid empty, so the lookup below fails and the "has it
                // been deleted" message is shown.
                if (!result.Canceled)
                {
                    uuid = result.UuId;
                }
            }
            else
            {
                uuid = credential.OnePasswordUuid;
            }

            // NullToEmpty turns a null stored UUID into an empty string before the lookup.
            if (!keyChain.TryGetItem(uuid.NullToEmpty(), out item))
            {
                LogManager.LogDebug("Unable to find credential in 1Password : " + credential.OnePasswordName, DebugLevel.High);
                ShowMessage(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted);
                return false;
            }

            // These debug lines record only the item ID and its flags, never the user name or
            // password.
            LogManager.LogDebug("1Password: ID: " + item.Id, DebugLevel.High);
            LogManager.LogDebug("1Password: EncryptedData is " + (string.IsNullOrEmpty(item.EncryptedData) ? "empty" : "not empty"), DebugLevel.High);
            LogManager.LogDebug("1Password: " + (item.IsFolder ? "is folder" : "is not folder"), DebugLevel.High);
            LogManager.LogDebug("1Password: " + (item.IsDeleted ? "is deleted" : "is not deleted"), DebugLevel.High);


            try
            {
                // A CryptographicException while reading these values is reported to the user as a
                // possibly changed password. Any other exception shows its own message, and both
                // cases return false.
                this.UserName = item.FindUsername();
                this.Password = item.FindPassword();
                return true;
            }
            catch (CryptographicException exception)
            {
                LogManager.LogDebug(exception);
                ShowMessage(MsgResources.UnableToDecryptOnePasswordEntryHasThePasswordChanged);
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception);
                ShowMessage(exception.Message);
            }

            return false;
        }
        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value means the entry is already chosen, so no prompt is expected.
            // Otherwise the always-prompt-for-password setting of the resolver's own credentials
            // decides.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
	        {
                return false;
	        }
            return this.credentialsConnection.OnePasswordAlwaysPromptForPassword;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            // The dynamic value is fetched before the null checks; nothing changes when owner, the
            // credential or the value is missing.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            // The same value is written as both the file-vault UUID and the web account ID, so
            // whichever mode Execute takes, it looks up that entry without prompting.
            credentialConnection.OnePasswordUuid = value;
            credentialConnection.OnePasswordAccountId = value;
            credentialConnection.PromptForCredential = false;
        }

        private bool OpenWeb(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
            {
                return false;
            }
            var username = string.Empty;
            var password = string.Empty;
            var secretKey = string.Empty;
            // With "use my account settings", the sign-in data comes from the user settings. If
            // any of the three values is empty, the settings dialog is shown and cancelling it
            // aborts. The values are read again afterwards.
            if (credentialConnection.OnePasswordUseMyAccountSettings)
            {
                if (String.IsNullOrEmpty(DataSourceService.UserSettings.OnePasswordUsername) || String.IsNullOrEmpty(DataSourceService.UserSettings.OnePasswordPassword) || String.IsNullOrEmpty(DataSourceService.UserSettings.OnePasswordSecretKey))
                {
                    if (!this.UIService.ShowOnePasswordMyAccountSettings())
                    {
                        return false;
                    }
                }

                username = DataSourceService.UserSettings.OnePasswordUsername;
                password = DataSourceService.UserSettings.OnePasswordPassword;
                secretKey = DataSourceService.UserSettings.OnePasswordSecretKey;
            }
            else
            {
                // Otherwise the user name and secret key come from the credential. The password is
                // either asked for each time, where an empty answer aborts, or taken from the
                // stored database password.
                username = credentialConnection.OnePasswordUsername;
                secretKey = credentialConnection.OnePasswordSecretKey;
                if (credentialConnection.OnePasswordAlwaysPromptForPassword)
                {
                    password = this.UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, ImageResources.CredentialOnePasswordLarge);
                    if (String.IsNullOrEmpty(password))
                    {
                        return false;
                    }
                }
                else
                {
                    password = credentialConnection.OnePasswordDatabasePassword;
                }
            }

            // The stored UUID doubles as the device ID. When it is blank, a random UUID is
            // generated for this sign-in only, since it is not saved back.
            var deviceId = String.IsNullOrWhiteSpace(credentialConnection.OnePasswordUuid) ? PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid() : credentialConnection.OnePasswordUuid;

            var endpoint = credentialConnection.OnePasswordWebEndpoint;
            var url = credentialConnection.OnePasswordWebUrl;

            // Self-hosted sign-in uses the custom URL; any other host mode uses the endpoint
            // setting.
            var initialized = credentialConnection.OnePasswordWebHostMode == OnePasswordWebHostMode.SelfHosted ? OnePasswordService.Initialize(username, password, secretKey, deviceId, url) : OnePasswordService.Initialize(username, password, secretKey, deviceId, endpoint);

            if (!initialized)
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword), false);
                return false;
            }

            // In prompt mode the user picks an account from all loaded vaults and that account's
            // user name and password are returned; cancelling returns false.
            if (credentialConnection.PromptForCredential)
            {
                var result = UIService.ShowSelectOnePasswordWebEntry(OnePasswordService.Vaults);
                if (result.Canceled)
                {
                    return false;
                }

                this.UserName = result.Account.Username;
                this.Password = result.Account.Password;

                return true;
            }
            else if (OnePasswordService.Vaults.Any())
            {
                // Otherwise vaults are searched in order and the first account whose ID equals the
                // stored account ID wins. The domain is taken from the field named by
                // OnePasswordWebDomainField only when that field exists and is non-empty.
                foreach (var vault in OnePasswordService.Vaults)
                {
                    var acount = vault.Accounts.FirstOrDefault(x => x.Id == credentialConnection.OnePasswordAccountId);
                    if (acount != null)
                    {
                        this.UserName = acount.Username;
                        this.Password = acount.Password;

                        var field = acount.Fields.FirstOrDefault(f => f.Name == credentialConnection.OnePasswordWebDomainField);
                        if (field != null && !string.IsNullOrEmpty(field.Value))
                        {
                            this.Domain = field.Value;
                        }

                        return true;
                    }
                }
            }

            // No vaults, or no matching account in any vault, yields false with no message.
            return false;
        }
    }
}
