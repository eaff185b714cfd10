using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The dialogs that the core shows; the client implements them.
    /// </summary>
    public interface IUIService : IService
    {
        void ShowAccessDenied(SecurityResult result);

        /// <summary>
        /// Whether the Control key is held down.
        /// </summary>
        bool ControlPressed { get; }

        /// <summary>
        /// Hides what ShowWaitProgress shows.
        /// </summary>
        void HideWaitProgress();

        /// <summary>
        /// Asks the user to confirm; true for Yes. defaultYes makes Yes the default answer.
        /// </summary>
        bool ShowConfirmationMessage(string message, bool defaultYes, System.Windows.Forms.MessageBoxIcon icon);

        void ShowErrorMessage(string message);

        void ShowMessage(string message);

        /// <summary>
        /// Asks for the login of a MySQL server (the user name editable when
        /// userNameChangeEnabled); credentialsOfflineWarning adds that the offline copy is opened
        /// with them.
        /// </summary>
        IMySQLLoginResult ShowMySQLLogin(string userName, bool userNameChangeEnabled, string defaultDatabase, bool credentialsOfflineWarning);

        /// <summary>
        /// Asks the comment of an entry being opened (a required one may not be blank); null when
        /// the user cancels.
        /// </summary>
        string ShowOpenConnectionComment(string name, bool isRequired);

        /// <summary>
        /// The Duo factor window: the user's Duo keys, API host and user name, checked with Duo,
        /// are set on the data source; true once set.
        /// </summary>
        bool ShowDuoFactor(Business.DataSources.BaseConnectionDataSource dataSource);

        /// <summary>
        /// Asks for the login of a SQL Server (the SQL Server login window): the values given
        /// are shown and those already known are locked.
        /// </summary>
        ISQLServerLoginResult ShowSQLServerLogin(string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt, bool isUnlockMode, bool rememberCredentialsVisible);

        /// <summary>
        /// Asks for a new password of a SQLite file, twice; isNew when the file is being made.
        /// </summary>
        Daldevel.RemoteDesktopManager.Business.Setup.ISQLiteLoginResult ShowSQLiteChangePassword(bool isNew);

        /// <summary>
        /// Asks for the password of a SQLite file.
        /// </summary>
        Daldevel.RemoteDesktopManager.Business.Setup.ISQLiteLoginResult ShowSQLiteLogin();

        /// <summary>
        /// Tells the user what is wrong with what they entered.
        /// </summary>
        void ShowValidationMessage(string message);

        /// <summary>
        /// Shows that the program is busy with the text, once the work has lasted delay
        /// milliseconds, until HideWaitProgress.
        /// </summary>
        void ShowWaitProgress(string text, int delay);

        /// <summary>
        /// A question with three answers: Yes (named yesText), No (named noText) and Cancel.
        /// </summary>
        System.Windows.Forms.DialogResult ShowYesNoCancelMessage(string message, string yesText, string noText);

        /// <summary>
        /// Asks the code of the second sign-in step of a Passportal server, given by the method
        /// named (e.g. "Sms"); null or empty when the user cancels.
        /// </summary>
        string ShowPassPortalTwoFactorLogin(string method);

        /// <summary>
        /// Lets the user pick the credential an entry uses among the connections (those of the
        /// group, or of the private vault); null when the user closes the list without a choice.
        /// </summary>
        Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch);

        System.Windows.Forms.DialogResult ShowYesNoQuestionMessage(string message);

        void ShowUpdateAvailable(System.Version version, string versionHistoryUrl);

        /// <summary>
        /// Lets the user pick one of a remote computer's displays, listed one per row (columns
        /// DisplayNo, IsPrimary, Height, Width); the index of the row picked, or -1.
        /// </summary>
        int ShowSelectScreenDisplay(Core.DataTable displays);

        /// <summary>
        /// A question with three answers under the image: Yes, No and Cancel, named yesText,
        /// noText and cancelText (their usual names where null); informativeText, when not empty,
        /// is shown below the message.
        /// </summary>
        System.Windows.Forms.DialogResult ShowYesNoCancelMessage(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText, string informativeText);

        /// <summary>
        /// Shows the message that the entry's events ask to confirm before it connects, with a
        /// field for its pass code; true when the user goes on with the right pass code.
        /// </summary>
        bool ShowBeforeConnectionPromptMessage(ConnectionEvents connectionEvents);

        /// <summary>
        /// Asks the passphrase of a private key; null when the user cancels.
        /// </summary>
        string ShowPrivateKeyPassphrase();

        /// <summary>
        /// Asks the master key of a data source; null when the user cancels.
        /// </summary>
        string ShowAskMasterKey();

        /// <summary>
        /// Lets the user edit the Azure Key Vault settings of their account in the data source;
        /// true once they are saved.
        /// </summary>
        bool ShowAzureKeyVaultMyAccountSettings();

        /// <summary>
        /// Lets the user pick a random free port, none of excludedPorts; -1 when none is picked.
        /// </summary>
        int GeneratePort(int[] excludedPorts);

        /// <summary>
        /// Shows a message of the system (e.g. the one a data source's administrator left).
        /// </summary>
        void ShowSystemMessage(string message);

        /// <summary>
        /// Asks the sender's details (name, company, e-mail) and message of an e-mail to support,
        /// starting from emailInfo, with body as the message when given; the details entered, or
        /// null when the user cancels.
        /// </summary>
        EmailInfo ShowViewLogsFile(EmailInfo emailInfo, string body);

        /// <summary>
        /// Asks a password under the title (and image); null or empty when the user cancels.
        /// </summary>
        string ShowLoginPassword(string title, Daldevel.Drawing.Image image);

        /// <summary>
        /// The 1Password settings of the user's account; true once they are saved.
        /// </summary>
        bool ShowOnePasswordMyAccountSettings();

        /// <summary>
        /// Lets the user pick one of the texts; its index, or -1 when the user cancels.
        /// </summary>
        int ShowSelectListItem(string title, string[] items);

        /// <summary>
        /// Lets the user pick an item of the 1Password account's vaults.
        /// </summary>
        SelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.Vault[] vaults);

        /// <summary>
        /// Lets the user pick a site of the credential's LastPass vault.
        /// </summary>
        SelectLastPassEntryResult ShowSelectLastPassEntry(CredentialsConnection credentialConnection);

        /// <summary>
        /// Runs the action while the text shows that the program is busy, and returns when it
        /// ends; the user interface stays drawn meanwhile.
        /// </summary>
        void ShowWaitProgress(string text, System.Action action);

        /// <summary>
        /// A notice that shows for a moment without taking the focus (title, text and image).
        /// </summary>
        void ShowStatusToolTip(string title, string text, Daldevel.Drawing.Image image);

        /// <summary>
        /// Lets the user pick an entry of the vault of the opened hub.
        /// </summary>
        SelectDaldevelHubEntryResult ShowSelectDaldevelHubEntry(Daldevel.Hub.Interoperability.Entities.Instances.HubInstance instance, Daldevel.Hub.Interoperability.Entities.HubVault vault);

        /// <summary>
        /// Asks the questions of an SSH server's keyboard-interactive sign-in (named, with its
        /// instructions); the answers are set on the items.
        /// </summary>
        IPromptAuthenticationRequestResult ShowPromptAuthenticationRequest(string name, string instructions, Rebex.Net.SshAuthenticationRequestItemCollection items);

        /// <summary>
        /// Lets the user describe the attachment made from the file; OK once it is to be saved.
        /// </summary>
        System.Windows.Forms.DialogResult ShowAttachment(AttachmentItem attachmentItem, bool isNew, string fileName);

        /// <summary>
        /// Lets the user pick files of the extensions ("*" for all), or a folder; null when the
        /// user cancels.
        /// </summary>
        string[] ShowOpenPanel(string[] filter, bool multiSelect, bool chooseFolder);
    }
}
