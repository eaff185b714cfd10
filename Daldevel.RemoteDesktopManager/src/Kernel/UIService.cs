using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The user interface as the core reaches it: the main window, the navigation mode, and the
    /// dialogs of the registered IUIService. Not static: the credential resolvers hold one
    /// (CredentialResolver.UIService) for the dialogs they open on themselves (see
    /// UIService.Credentials.cs).
    /// </summary>
    public partial class UIService
    {
        public static IMainForm FrmMain { get; set; }

        /// <summary>
        /// Set once the main window has been built.
        /// </summary>
        public static bool MainFormReady { get; set; }

        public static ViewMode ViewMode { get; set; }

        /// <summary>
        /// Whether the Control key is held down; false while no user interface is registered.
        /// </summary>
        public static bool ControlPressed => ServiceLocator.TryGet<IUIService>()?.ControlPressed == true;

        private static IUIService Service => ServiceLocator.Get<IUIService>();

        /// <summary>
        /// Runs the action on the UI thread and waits for it; an error is logged.
        /// </summary>
        public static void Invoke(System.Action action)
        {
            Managers.ThreadManager.Invoke(action, false, true);
        }

        public static void ShowAccessDenied(SecurityResult result)
        {
            Service.ShowAccessDenied(result);
        }

        public static void ShowErrorMessage(string message)
        {
            Service.ShowErrorMessage(message);
        }

        /// <summary>
        /// Hides the busy indication; nothing to do without a user interface.
        /// </summary>
        public static void HideWaitProgress()
        {
            ServiceLocator.TryGet<IUIService>()?.HideWaitProgress();
        }

        /// <summary>
        /// Refreshes what the main window shows of the current data source.
        /// </summary>
        public static void RefreshView()
        {
            FrmMain?.RefreshView(false);
        }

        /// <summary>
        /// An information message (the asterisk icon of the original message boxes).
        /// </summary>
        public static void ShowAsteriskMessage(string message)
        {
            Service.ShowMessage(message);
        }

        public static bool ShowConfirmationMessage(string message, bool defaultYes, System.Windows.Forms.MessageBoxIcon icon)
        {
            return Service.ShowConfirmationMessage(message, defaultYes, icon);
        }

        /// <summary>
        /// Shows the error; with logError it is also written to the log.
        /// </summary>
        public static void ShowErrorMessage(string message, bool logError)
        {
            if (logError)
            {
                Managers.LogManager.LogError(message);
            }

            Service.ShowErrorMessage(message);
        }

        public static IMySQLLoginResult ShowMySQLLogin(string userName, bool userNameChangeEnabled, string defaultDatabase, bool credentialsOfflineWarning)
        {
            return Service.ShowMySQLLogin(userName, userNameChangeEnabled, defaultDatabase, credentialsOfflineWarning);
        }

        /// <summary>
        /// Asks the comment of an entry being opened; null when the user cancels.
        /// </summary>
        public static string ShowOpenConnectionComment(string name, bool isRequired)
        {
            return Service.ShowOpenConnectionComment(name, isRequired);
        }

        /// <summary>
        /// Lets the user set up the Duo factor of the data source; true once it is set.
        /// </summary>
        public static bool ShowDuoFactor(Business.DataSources.BaseConnectionDataSource dataSource)
        {
            return Service.ShowDuoFactor(dataSource);
        }

        public static ISQLServerLoginResult ShowSQLServerLogin(string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt, bool isUnlockMode, bool rememberCredentialsVisible)
        {
            return Service.ShowSQLServerLogin(userName, userNameEditable, database, domain, integratedSecurity, isOfflinePrompt, isUnlockMode, rememberCredentialsVisible);
        }

        public static Business.Setup.ISQLiteLoginResult ShowSQLiteChangePassword(bool isNew = false)
        {
            return Service.ShowSQLiteChangePassword(isNew);
        }

        public static Business.Setup.ISQLiteLoginResult ShowSQLiteLogin()
        {
            return Service.ShowSQLiteLogin();
        }

        public static void ShowValidationMessage(string message)
        {
            Service.ShowValidationMessage(message);
        }

        /// <summary>
        /// Shows that the program is busy (see IUIService.ShowWaitProgress); nothing is shown
        /// without a user interface.
        /// </summary>
        public static void ShowWaitProgress(string text, int delay)
        {
            ServiceLocator.TryGet<IUIService>()?.ShowWaitProgress(text, delay);
        }

        /// <summary>
        /// A question with the answers Yes (yesText), No (noText) and Cancel; owner is the
        /// window it belongs to (the current one when null).
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowYesNoCancelMessage(object owner, string message, string yesText, string noText)
        {
            return Service.ShowYesNoCancelMessage(message, yesText, noText);
        }

        public static void ShowMessage(string message)
        {
            Service.ShowMessage(message);
        }

        public static string ShowPassPortalTwoFactorLogin(string method)
        {
            return Service.ShowPassPortalTwoFactorLogin(method);
        }

        public static Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            return Service.ShowSelectCredentialsFromList(connections, group, promptFromPrivateVault, isPrivateVaultSearch);
        }

        public static System.Windows.Forms.DialogResult ShowYesNoQuestionMessage(string message)
        {
            return Service.ShowYesNoQuestionMessage(message);
        }

        /// <summary>
        /// Lets the user pick one of a remote computer's displays; the index of the row picked,
        /// or -1.
        /// </summary>
        public static int ShowSelectScreenDisplay(Core.DataTable displays)
        {
            return Service.ShowSelectScreenDisplay(displays);
        }

        public static void ShowUpdateAvailable(System.Version version, string versionHistoryUrl)
        {
            Service.ShowUpdateAvailable(version, versionHistoryUrl);
        }

        /// <summary>
        /// A question with the answers Yes, No and Cancel under the image (see
        /// IUIService.ShowYesNoCancelMessage).
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowYesNoCancelMessage(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText, string informativeText)
        {
            return Service.ShowYesNoCancelMessage(image, message, yesText, noText, cancelText, informativeText);
        }

        /// <summary>
        /// The before-connection prompt of the entry's events; true when the user goes on.
        /// </summary>
        public static bool ShowBeforeConnectionPromptMessage(ConnectionEvents connectionEvents)
        {
            return Service.ShowBeforeConnectionPromptMessage(connectionEvents);
        }

        /// <summary>
        /// The passphrase of a private key; null when the user cancels.
        /// </summary>
        public static string ShowPrivateKeyPassphrase()
        {
            return Service.ShowPrivateKeyPassphrase();
        }

        /// <summary>
        /// The master key of a data source; null when the user cancels.
        /// </summary>
        public static string ShowAskMasterKey()
        {
            return Service.ShowAskMasterKey();
        }

        public static IPromptAuthenticationRequestResult ShowPromptAuthenticationRequest(string name, string instructions, Rebex.Net.SshAuthenticationRequestItemCollection items)
        {
            return Service.ShowPromptAuthenticationRequest(name, instructions, items);
        }

        /// <summary>
        /// The Azure Key Vault settings of the user's account; true once they are saved.
        /// </summary>
        public static bool ShowAzureKeyVaultMyAccountSettings()
        {
            return Service.ShowAzureKeyVaultMyAccountSettings();
        }

        /// <summary>
        /// A random free port that the user picks, none of excludedPorts; -1 when none is
        /// picked. owner is the window it belongs to (the current one when null).
        /// </summary>
        public static int GeneratePort(int[] excludedPorts, object owner)
        {
            return Service.GeneratePort(excludedPorts);
        }

        public static void ShowSystemMessage(string message)
        {
            Service.ShowSystemMessage(message);
        }

        /// <summary>
        /// The sender's details and message of an e-mail to support; null when the user cancels.
        /// </summary>
        public static EmailInfo ShowViewLogsFile(EmailInfo emailInfo, string body)
        {
            return Service.ShowViewLogsFile(emailInfo, body);
        }
    }
}
