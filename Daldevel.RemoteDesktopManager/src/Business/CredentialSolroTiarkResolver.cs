/*
 * Resolves credentials from a SolroTiark vault over a session token. Execute logs in with the
 * credential's user or with the user's data-source settings, then picks an account from a list or
 * by SolroTiarkAccountID and reads its password. It fills the user name, password and description,
 * and the domain in one case. The finally block logs off on every path after a successful login.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads an account of a SolroTiark vault: the one the credential keeps (SolroTiarkAccountID),
    /// or, with SolroTiarkAlwaysPromptWithList, one the user picks among the accounts of every
    /// safe that match the keywords. It signs in as the credential's user, or as the user's own
    /// account (the data source's user settings), and signs off when done.
    /// </summary>
    public class CredentialSolroTiarkResolver : CredentialResolver
    {
        public CredentialSolroTiarkResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Unlike the other resolvers, this one always uses the connection's credential, not
            // the one given to the constructor.
            var credential = credConnection.Credentials;
            var url = credential.SolroTiarkUrl;
            // An empty virtual directory falls back to PasswordVault.
            var application = string.IsNullOrEmpty(credential.SolroTiarkVirtualDirectoryName) ? "PasswordVault" : credential.SolroTiarkVirtualDirectoryName;
            // Only API v10 honours the chosen authentication mode; any other version logs in with
            // SolroTiark mode.
            var mode = credential.SolroTiarkApiVersion == SolroTiarkApiVersion.v10 ? credential.SolroTiarkAuthenticationMode : SolroTiarkAuthenticationMode.SolroTiark;
            var token = credential.SolroTiarkUseMyAccountSettings
                ? SolroTiarkManager.Login(url, application, credential.SolroTiarkApiVersion, mode, DataSourceService.UserSettings.SolroTiarkUsername, DataSourceService.UserSettings.SolroTiarkPassword)
                : SolroTiarkManager.Login(url, application, credential.SolroTiarkApiVersion, mode, credential.SolroTiarkUsername, credential.SolroTiarkPassword);
            // An empty token means the login failed, and Execute returns before the try, so no
            // logoff is sent.
            if (string.IsNullOrEmpty(token))
            {
                this.ShowErrorMessage(MsgResources.SolroTiarkUnableToConnectToServer);
                return false;
            }

            try
            {
                SolroTiarkAccount account;
                if (credential.SolroTiarkAlwaysPromptWithList)
                {
                    // Collects the accounts of every safe that match the keywords, in safe order;
                    // a null safe list gives none.
                    var accounts = (SolroTiarkManager.GetSafes(url, application, token) ?? new string[0])
                        .SelectMany(safe => SolroTiarkManager.GetAccounts(url, application, token, safe, credential.SolroTiarkKeywords)).ToArray();
                    // Shown as SafeName\Name, so two accounts with the same name in different
                    // safes stay apart.
                    var index = UIService.ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_SolroTiark, accounts.Select(a => a.SafeName + "\\" + a.Name).ToArray());
                    // A negative index returns false; unlike the other resolvers, no cancel
                    // exception is thrown here.
                    if (index < 0)
                    {
                        return false;
                    }

                    account = accounts[index];
                }
                else
                {
                    account = string.IsNullOrEmpty(credential.SolroTiarkAccountID) ? null : SolroTiarkManager.GetAccount(url, application, token, credential.SolroTiarkAccountID);
                }

                // A missing account and a missing password both end as CredentialNotFound.
                var password = account == null ? null : SolroTiarkManager.GetPassword(url, application, token, account.ID);
                if (password == null)
                {
                    this.ShowErrorMessage(MsgResources.CredentialNotFound);
                    return false;
                }

                this.UserName = account.UserName;
                this.Password = password;
                // Domain is the account's address only when the domain is searched by field and
                // that field is Address; otherwise it is null.
                this.Domain = credential.SolroTiarkDomainSearchMethod == SolroTiarkDomainSearchMethod.Field && credential.SolroTiarkDomainField == SolroTiarkDomainField.Address ? account.Address : null;
                this.Description = account.Name;
                return true;
            }
            finally
            {
                SolroTiarkManager.Logoff(url, application, credential.SolroTiarkApiVersion, token);
            }
        }
    }
}
