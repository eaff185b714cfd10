using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's account on the online service (Options.DaldevelAccountUsername, signed in with
    /// its application password, else through the sign-in pages).
    /// </summary>
    public static class RDMOManager
    {
        private static readonly object loginLock = new object();

        /// <summary>
        /// Whether a failed sign-in through the sign-in service keeps the data source online (no
        /// switch to offline) and keeps the account's saved refresh token.
        /// </summary>
        public static bool DisableGoOfflineFromLucidLogin { get; set; }

        public static bool IsLogged => WebProxy != null;

        /// <summary>
        /// The account signed in; null while none is.
        /// </summary>
        public static string LoggedUserName { get; private set; }

        /// <summary>
        /// The client of the signed-in account; null while none is signed in.
        /// </summary>
        public static IRDMOClient WebProxy { get; private set; }

        /// <summary>
        /// Asks the online service for the licences of the account, signing it in first when none
        /// is, and applies the first valid one to this program; false when the sign-in fails, when
        /// the service fails, or when it gives none valid here, which the user is told. A cancelled
        /// sign-in is not told: it signs the account out, so the next call signs in again.
        /// </summary>
        public static bool ApplyUserLicense()
        {
            if (WebProxy == null && !Login(false, false))
            {
                return false;
            }

            var client = WebProxy;

            RDMOUserLicense[] licenses;
            try
            {
                licenses = client.GetUserLicenses();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                if (client.UserCanceled)
                {
                    Logout(false);
                    return false;
                }

                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, ex.Message));
                return false;
            }

            var license = licenses?.FirstOrDefault(l => RegistrationManager.IsValidLicense(l.Serial));
            if (license == null)
            {
                LogManager.LogInfo("The online service gave no licence that this program accepts.");
                UIService.ShowMessage(MsgResources.NoLicenseWasFoundForYourAccount);
                return false;
            }

            OptionManager.Options.RegistrationSerial = license.Serial;
            OptionManager.Options.RegistrationName = license.Name;
            OptionManager.SaveOptions(true);
            return true;
        }

        /// <summary>
        /// Signs the account of the options in: true when the online service accepted it. With
        /// forcePrompt the sign-in pages are shown even with a saved session; silent keeps a
        /// refusal from being told to the user.
        /// </summary>
        public static bool Login(bool forcePrompt, bool silent)
        {
            lock (loginLock)
            {
                var wrapper = new CloudManagerWrapper();
                var client = new RDMOWebApiClient(wrapper) { InitialUserName = OptionManager.Options.DaldevelAccountUsername };
                wrapper.Client = client;

                RDMOLoginEntity login = null;
                try
                {
                    login = client.Login(OptionManager.Options.DaldevelAccountUsername, null, forcePrompt, UIResources.lblApplication);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }

                if (login == null || !client.IsLogged)
                {
                    if (!silent && !client.UserCanceled)
                    {
                        UIService.ShowErrorMessage(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials);
                    }

                    return false;
                }

                WebProxy = client;
                LoggedUserName = string.IsNullOrEmpty(login.Email) ? client.Email ?? OptionManager.Options.DaldevelAccountUsername : login.Email;
                ProcessMessages(login);
                return true;
            }
        }

        /// <summary>
        /// Signs the account out; with resetCredentials its saved application password is
        /// forgotten too.
        /// </summary>
        public static void Logout(bool resetCredentials)
        {
            lock (loginLock)
            {
                var client = WebProxy as RDMOWebApiClient;
                WebProxy = null;
                LoggedUserName = null;
                if (client != null)
                {
                    try
                    {
                        client.Logout();
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                if (resetCredentials)
                {
                    OptionManager.Options.DaldevelAccountApplicationPassword = string.Empty;
                    OptionManager.SaveOptions(true);
                }
            }
        }

        /// <summary>
        /// Shows the messages that the online service gave with a sign-in, each once.
        /// </summary>
        public static void ProcessMessages(RDMOLoginEntity login)
        {
            if (login?.Messages == null)
            {
                return;
            }

            foreach (var message in login.Messages.Where(m => !string.IsNullOrWhiteSpace(m)))
            {
                UIService.ShowMessage(message);
            }

            login.Messages = null;
        }

        /// <summary>
        /// Tells the online service who registered; nothing is sent while no account is signed in.
        /// </summary>
        public static void SendRegistrationStandard(string name)
        {
            var client = WebProxy;
            if (client == null)
            {
                return;
            }

            try
            {
                client.SendRegistrationStandard(name);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Sends a database's schema to the support of the online service; false while no account
        /// is signed in, as nothing can be sent then.
        /// </summary>
        public static bool SendSchemaMessage(string schema, string body)
        {
            var client = WebProxy;
            if (client == null)
            {
                return false;
            }

            try
            {
                client.SendSupportMessage(string.Empty, LoggedUserName, "Database schema", body, schema, ApplicationManager.Descriptor?.LicenseProductName);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// The user's account as the owner of a client of the online service: the service of
        /// the options, signed in to with the account of the options.
        /// </summary>
        public class CloudManagerWrapper : ICloudDataSource
        {
            /// <summary>
            /// The client this account signs in (set by its maker); without one, signing in signs
            /// the account of RDMOManager in.
            /// </summary>
            public RDMOWebApiClient Client { get; set; }

            public bool RequiresCloudAuthentication => true;

            public string Server => OptionManager.Options.RDMOUrl;

            public void Login()
            {
                if (this.Client == null)
                {
                    RDMOManager.Login(false, true);
                    return;
                }

                this.Client.Login(OptionManager.Options.DaldevelAccountUsername, null, false, UIResources.lblApplication);
            }

            /// <summary>
            /// Forgets the client's session: the next call signs in again.
            /// </summary>
            public void Logoff(bool resetCredentials = true)
            {
                this.Client?.ResetWebClient();
            }
        }
    }
}
