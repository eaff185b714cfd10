/*
 * Opens a LastPass vault for a connection's LastPass account through the PasswordManagerAccess
 * library and lets the user pick an account entry from it. Init calls GetVault, which checks the
 * account name and calls Process. Process gets the master password, stored or prompted, and
 * GetVaultUsingSession opens the vault with a device trust token and a LastPassUI that answers
 * two-factor prompts through Kernel.UIService. The opened vault is held in the static vault field,
 * which every lookup reads. It is also cached per account name, so SelectLastPassEntry can tell
 * whether the current vault belongs to the requested account. AccountList and TryGetItem only read
 * the current vault, so a successful Init must come first.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using PasswordManagerAccess.LastPass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LastPassManager
    {
        #region Properties

        /// <summary>
        /// Debug prefix.
        /// </summary>
        private const string DebugPrefix = "LastPassManager.";
        /// <summary>
        /// Maps a LastPass account name to the vault last opened for it; AddCachedVault replaces
        /// entries and RemoveCachedVault drops one after a failed open.
        /// </summary>
        private static readonly Dictionary<string, Vault> vaultCache = new Dictionary<string, Vault>();

        /// <summary>
        /// The vault in use, assigned both inside Process and again in Init; it becomes null after
        /// a failed or cancelled open, which makes IsInitialized false.
        /// </summary>
        private static Vault vault;

        /// <summary>
        /// Indicates whether the manager has been initialized.
        /// </summary>
        public static bool IsInitialized => vault != null;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns null rather than an empty sequence when no vault is open, which
        /// SelectLastPassEntry uses to detect a failed Init.
        /// </summary>
        public static IEnumerable<Account> AccountList()
        {
            if (vault == null)
            {
                return null;
            }

            return vault.Accounts;
        }


        /// <summary>
        /// Returns the device trust token stored for username, creating and persisting one on first
        /// use so later logins present the same token.
        /// </summary>
        public static string GetLastPassTrustToken(string username)
        {

            var trustToken = OptionManager.OptionExtension.GetLastPassTwoFactorTrustToken(username);

            if (string.IsNullOrEmpty(trustToken))
            {
                // Two GUIDs in "N" format give 64 hex digits; lowercasing and keeping the first 45
                // makes every new token exactly 45 lowercase hex characters.
                var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                token = token.ToLowerInvariant();
                token = token.Substring(0, 45);
                OptionManager.OptionExtension.AddLastPassTrustDeviceToken(username, token);

                trustToken = token;
            }

            return trustToken;
        }


        /// <summary>
        /// Initialize the LastPass Manager.
        /// </summary>
        /// <param name="credentialsConnection"></param>
        /// <param name="credentialResolveMode"></param>
        public static void Init(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UI)
        {
            LogDebug(nameof(Init), "Enter");

            // GetVault returns null on an empty account name, a cancelled prompt or a failed
            // login, so an earlier vault is discarded here even when the new open fails.
            vault = GetVault(
                credentialsConnection,
                credentialResolveMode
            );
            // AddCachedVault ignores a null vault or an empty name, so only successful opens are
            // cached.
            AddCachedVault(credentialsConnection.LastPassAccountName, vault);

            LogDebug(nameof(Init), "Exit");
        }

        /// <summary>
        /// Select an entry from LastPass.
        /// </summary>
        /// <param name="credentialConnection"></param>
        /// <returns></returns>
        public static Account SelectLastPassEntry(CredentialsConnection credentialConnection)
        {
            LogDebug(nameof(SelectLastPassEntry), "Enter");

            // Reopens when no vault is open or when the cached vault for this account is not the
            // current one, meaning the current vault belongs to another account; with an empty
            // account name GetCachedVault returns null, so Init always runs.
            if (!IsInitialized || GetCachedVault(credentialConnection.LastPassAccountName) != vault)
            {
                Init(credentialConnection);
            }

            // Init may have left vault null after an empty name, a cancel or a failed login.
            if (AccountList() == null)
            {
                LogSilentAndDebug(@"Unable to get content of vault");
                return null;
            }

            // The dialog reports the chosen entry's identifier in UuId, which TryGetItem matches
            // against Account.Id.
            var result = Kernel.UIService.ShowSelectLastPassEntry(credentialConnection);
            if (result.Canceled)
            {
                LogDebug(nameof(SelectLastPassEntry), "frmSelectLastPassEntry displayed, user cancel occurred");
                return null;
            }

            // An unknown id means the entry is not in the vault that was loaded.
            if (TryGetItem(result.UuId, out Account accountInfo) == false)
            {
                LogSilentAndDebug("Unable to find account information in LastPass : " + credentialConnection.LastPassName);
                Kernel.UIService.ShowMessage(MsgResources.UnableToLoadLastPassEntryHasItBeenDeleted);
                return null;
            }

            LogDebug(nameof(SelectLastPassEntry), "Exit normal");

            return accountInfo;
        }

        /// <summary>
        /// CheckInit runs outside the try, so an uninitialized manager throws
        /// InvalidOperationException to the caller instead of returning false.
        /// </summary>
        public static bool TryGetItem(string accountId, out Account account)
        {
            CheckInit();
            account = null;

            try
            {
                // Matching is exact string equality; FirstOrDefault gives null when nothing
                // matches, and with duplicate ids the first wins.
                Account item = vault.Accounts.FirstOrDefault(i => i.Id == accountId);

                if (item != null)
                {
                    account = item;
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Adds a Vault to the cache
        /// </summary>
        /// <param name="lastPassAccountName"></param>
        /// <param name="newVault"></param>
        private static void AddCachedVault(string lastPassAccountName, Vault newVault)
        {
            // Null vaults and empty names are never stored, so GetCachedVault can use null to mean
            // no entry.
            if (string.IsNullOrEmpty(lastPassAccountName) || newVault == null)
            {
                return;
            }

            // Removing first turns Add into a replace; Add alone throws ArgumentException on an
            // existing key.
            if (vaultCache.ContainsKey(lastPassAccountName))
            {
                vaultCache.Remove(lastPassAccountName);
            }

            vaultCache.Add(lastPassAccountName, newVault);
        }

        /// <summary>
        /// Check if manager is initialized.
        /// </summary>
        private static void CheckInit()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException(@"Manager has not been initialized!");
            }
        }

        /// <summary>
        /// Gets a cached Vault from the cache.
        /// </summary>
        /// <param name="lastPassAccountName"></param>
        /// <returns></returns>
        private static Vault GetCachedVault(string lastPassAccountName)
        {
            if (string.IsNullOrEmpty(lastPassAccountName))
            {
                return null;
            }

            if (!vaultCache.TryGetValue(lastPassAccountName, out Vault cachedVault))
            {
                return null;
            }

            return cachedVault;
        }

        /// <summary>
        /// The application name is sent to LastPass as the client description.
        /// </summary>
        private static string GetDescription()
        {
            var v = ApplicationManager.ApplicationName;

            return v;
        }

        /// <summary>
        /// Gets the Vault from the credentialsConnection.
        /// </summary>
        /// <param name="credentialsConnection"></param>
        /// <param name="credentialResolveMode"></param>
        /// <returns></returns>
        private static Vault GetVault(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UI)
        {
            LogDebug(nameof(GetVault), "Enter");
            // Logs only the lengths of the account name and password, each hidden inside a random
            // GUID.
            LogDbgCode(credentialsConnection.LastPassAccountName, credentialsConnection.LastPassPassword);

            // With no account name there is nothing to log into, so no prompt or network call
            // happens.
            if (string.IsNullOrEmpty(credentialsConnection.LastPassAccountName))
            {
                LogDebug(nameof(GetVault), "LastPassAccountName is empty, exit");
                return null;
            }

            try
            {
                return Process(
                    credentialsConnection,
                    credentialResolveMode
                );
            }
            catch (Exception e)
            {
                // A user cancel propagates so the caller can abandon the connection; any other
                // failure drops this account's cached vault, shows an error and returns null.
                if (ErrorManager.IsException<UserCancelConnectionException>(e))
                {
                    throw;
                }

                LogDebug(nameof(GetVault), e.Message);
                RemoveCachedVault(credentialsConnection.LastPassAccountName);
                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid, false);
            }

            return null;
        }

        /// <summary>
        /// Gets the Vault from the username and the password.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private static Vault GetVaultUsingSession(string username, string password, bool isDesktopMode, LastPassTwoFactorAuthenticationTrustMode trustMode)
        {
            LogDebug($"{nameof(GetVault)}(string username, string password)", string.Empty);

            // Any trust mode other than Never asks LastPass to remember this device, which needs
            // the persistent token; with Never an empty token is sent.
            bool trustDevice = trustMode != LastPassTwoFactorAuthenticationTrustMode.Never;
            string trustToken = string.Empty;
            if (trustDevice)
            {
                trustToken = GetLastPassTrustToken(username);
            }

            // isDesktopMode picks the Desktop or Mobile platform reported to LastPass.
            var client = new ClientInfo(isDesktopMode ? Platform.Desktop : Platform.Mobile, trustToken, GetDescription());

            // Vault.Open performs the login and download; LastPassUI answers any two-factor
            // challenge it raises.
            return Vault.Open(username, password, client, new LastPassUI(trustMode));
        }

        /// <summary>
        /// Overwrites the second group of a random GUID (characters 9 to 12) with each input's
        /// length in hex; for example, a 20-character name puts "14" in that spot. Both GUIDs are
        /// then logged, joined by "+".
        /// </summary>
        private static void LogDbgCode(string part1, string part2)
        {
            part1 = part1 ?? string.Empty;
            part2 = part2 ?? string.Empty;

            string part1A = Guid.NewGuid().ToString();
            string part1B = part1A.Substring(9, 4);
            string part1C = part1.Length.ToString("X");
            part1A = part1A.Replace(part1B, part1C);

            string part2A = Guid.NewGuid().ToString();
            string part2B = part2A.Substring(9, 4);
            string part2C = part2.Length.ToString("X");
            part2A = part2A.Replace(part2B, part2C);

            LogDebug("VaultID", part1A + @"+" + part2A);
        }

        /// <summary>
        /// Every debug line is prefixed as "LastPassManager.&lt;method&gt;:".
        /// </summary>
        private static void LogDebug(string methodName, string message)
        {
            LogManager.LogDebug($"{DebugPrefix}{methodName}:{message}");
        }

        private static void LogSilentAndDebug(string message)
        {
            LogDebug("SilentException", message);
            LogManager.LogSilentError(message);
        }

        private static void LogSilentAndDebug(Exception exc)
        {
            LogDebug("SilentException", exc.Message);
            LogManager.LogSilentError(exc);
        }

        /// <summary>
        /// Gets the master password and opens the vault, also storing it in the vault field;
        /// returns null on every failure except a cancelled multifactor prompt.
        /// </summary>
        private static Vault Process(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.UI)
        {
            LogDebug("Process", "Enter");

            var accountPassword = credentialsConnection.LastPassPassword;
            // A prompt is needed when the connection demands one every time or holds no stored
            // password.
            if (credentialsConnection.LastPassAlwaysPromptForPassword ||
                string.IsNullOrEmpty(credentialsConnection.LastPassPassword))
            {
                LogDebug("Process", "AlwaysPromptForPassword, or password null");
                // Outside UI resolve mode no dialog may be shown, so the vault cannot be opened.
                if (credentialResolveMode != CredentialResolveMode.UI)
                {
                    return null;
                }

                var res = Kernel.UIService.ShowLastPassLogin(credentialsConnection.LastPassAccountName);
                if (res.Canceled)
                {
                    LogDebug("Process", "user pressed cancel in frmLastPassPassPhrase");
                    return null;
                }

                LogDebug("Process", "frmLastPassPassPhrase, user pressed ok");

                // The typed passphrase is used only for this login and is not written back to the
                // connection here.
                accountPassword = res.Passphrase;
            }

            try
            {
                vault = GetVaultUsingSession(credentialsConnection.LastPassAccountName,
                        accountPassword, OptionManager.Options.LastPassIsDesktopMode, OptionManager.Options.LastPassTwoFactorTrustMode);
                return vault;
            }
            catch (Exception ex)
            {
                // A cancelled multifactor prompt becomes UserCancelConnectionException, which
                // GetVault rethrows instead of treating it as a login failure.
                if (ex is PasswordManagerAccess.Common.CanceledMultiFactorException)
                {
                    throw new UserCancelConnectionException();
                }

                LogDebug("Process", ex.Message);
                // Other failures are reported to the user here, so GetVault's own catch never sees
                // them.
                Kernel.UIService.ShowErrorMessage(MsgResources.UnableToConnectToLastPassPleaseMakeSureYourInformationIsValid, false);
            }

            return null;
        }

        /// <summary>
        /// Removes a Vault from the cache
        /// </summary>
        /// <param name="lastPassAccountName"></param>
        private static void RemoveCachedVault(string lastPassAccountName)
        {
            if (string.IsNullOrEmpty(lastPassAccountName))
            {
                return;
            }

            if (vaultCache.ContainsKey(lastPassAccountName))
            {
                vaultCache.Remove(lastPassAccountName);
            }
        }

        /// <summary>
        /// Answers PasswordManagerAccess two-factor callbacks with application dialogs; every
        /// answer carries trustMode != Never as the remember-device flag, matching the token sent
        /// by GetVaultUsingSession.
        /// </summary>
        [Obfuscation]
        class LastPassUI : PasswordManagerAccess.LastPass.Ui.IUi
        {
            private readonly LastPassTwoFactorAuthenticationTrustMode trustMode;

            public LastPassUI(LastPassTwoFactorAuthenticationTrustMode trustMode)
            {
                this.trustMode = trustMode;
            }

            public PasswordManagerAccess.LastPass.Ui.OobResult ApproveDuo()
            {
                return AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode.Duo);
            }

            public PasswordManagerAccess.LastPass.Ui.OobResult ApproveLastPassAuth()
            {
                return AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode.LastPassAuthenticator);
            }

            public PasswordManagerAccess.Common.DuoChoice ChooseDuoFactor(PasswordManagerAccess.Common.DuoDevice[] devices)
            {
                // A cancelled dialog yields null instead of a DuoChoice.
                var r = Kernel.UIService.ShowPasswordManagerAccessDuo2FA(devices, true, false, true);
                if (r.Canceled)
                {
                    return null;
                }

                return new PasswordManagerAccess.Common.DuoChoice(r.DuoDevice, r.DuoFactor, trustMode != LastPassTwoFactorAuthenticationTrustMode.Never);
            }

            public string ProvideDuoPasscode(PasswordManagerAccess.Common.DuoDevice device)
            {
                // Reuses the code dialog in Duo mode and hands back only its passcode.
                return ProvidePasscode(mode: PasswordManagerAccessTwoFactorMode.Duo, false).Passcode;
            }

            public PasswordManagerAccess.LastPass.Ui.OtpResult ProvideGoogleAuthPasscode()
            {
                return ProvidePasscode(PasswordManagerAccessTwoFactorMode.GoogleAuth, false);
            }

            public PasswordManagerAccess.LastPass.Ui.OtpResult ProvideMicrosoftAuthPasscode()
            {
                return ProvidePasscode(PasswordManagerAccessTwoFactorMode.MicrosoftAuth, false);
            }

            public PasswordManagerAccess.LastPass.Ui.OtpResult ProvideYubikeyPasscode()
            {
                return ProvidePasscode(PasswordManagerAccessTwoFactorMode.YubikeyAuth, false);
            }

            public void UpdateDuoStatus(PasswordManagerAccess.Common.DuoStatus status, string text)
            {
            }

            /// <summary>
            /// Shows the out-of-band dialog labelled for method; a mode without a case here gets an
            /// empty label.
            /// </summary>
            private PasswordManagerAccess.LastPass.Ui.OobResult AskToApproveOutOfBand(PasswordManagerAccessTwoFactorMode method)
            {
                var passcode = string.Empty;

                string mfaOption = string.Empty;

                switch (method)
                {
                    case PasswordManagerAccessTwoFactorMode.LastPassAuthenticator:
                        mfaOption = BusinessResources.LastPassTwoFactorAuthenticationType_LastPassAuthenticator;
                        break;
                    case PasswordManagerAccessTwoFactorMode.Duo:
                        mfaOption = BusinessResources.LastPassTwoFactorAuthenticationType_Duo;
                        break;
                    case PasswordManagerAccessTwoFactorMode.LastPassEmail:
                        mfaOption = UIResources.lblEmail;
                        break;
                }

                var passcodeResult = Kernel.UIService.ShowPasswordManagerAccessOOB2FA(mfaOption);
                if (passcodeResult.Canceled)
                {
                    return PasswordManagerAccess.LastPass.Ui.OobResult.Cancel;
                }

                passcode = passcodeResult.Result;

                // A typed passcode is submitted directly, while an empty entry returns
                // WaitForApproval so approval is given on the other device.
                if (!string.IsNullOrEmpty(passcode))
                {
                    return PasswordManagerAccess.LastPass.Ui.OobResult.ContinueWithPasscode(passcode, trustMode != LastPassTwoFactorAuthenticationTrustMode.Never);
                }

                return PasswordManagerAccess.LastPass.Ui.OobResult.WaitForApproval(trustMode != LastPassTwoFactorAuthenticationTrustMode.Never);
            }

            /// <summary>
            /// Shows the code dialog for mode; cancel maps to OtpResult.Cancel, otherwise the
            /// entered code is returned with the remember-device flag.
            /// </summary>
            private PasswordManagerAccess.LastPass.Ui.OtpResult ProvidePasscode(PasswordManagerAccessTwoFactorMode mode, bool showRememberThisDevice = true)
            {
                var result = Kernel.UIService.ShowPasswordManagementTwoFactorLogin(mode, true);

                if (result.Canceled)
                {
                    return PasswordManagerAccess.LastPass.Ui.OtpResult.Cancel;
                }

                return new PasswordManagerAccess.LastPass.Ui.OtpResult(result.Result, trustMode != LastPassTwoFactorAuthenticationTrustMode.Never);
            }
        }
        #endregion Methods
    }
}
