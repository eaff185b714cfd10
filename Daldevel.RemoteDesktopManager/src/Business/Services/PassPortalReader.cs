using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Services
{
    /// <summary>
    /// Reads one password of a Passportal server for a credential, through PassPortalHelper: the
    /// user signs in (CacheRequestUserResult), the organization passphrase and the password may
    /// be asked (SetOrganizationPassphrase, SetPassword), then the password is read with them.
    /// </summary>
    public class PassPortalReader : IDisposable
    {
        private readonly CredentialsConnection credential;

        private string organizationPassphrase;

        private PassPortalRequestUserResult requestUser;

        private string token;

        private string userId;

        public PassPortalReader(CredentialsConnection credential)
        {
            this.credential = credential;
            this.organizationPassphrase = credential.PassPortalPassphrase;
        }

        public bool PromptForOrganizationPassPhrase => this.credential.PassPortalPromptForOrganizationPassphrase;

        /// <summary>
        /// Whether the password is picked from the server's list: always when the credential
        /// asks for it, and while it names no password.
        /// </summary>
        public bool PromptForPasswordList => this.credential.PassPortalPromptWithPasswordList || this.credential.PassPortalPasswordID <= 0;

        /// <summary>
        /// Signs the user in (the password asked when PromptForPassword) and keeps the answer;
        /// false, after a message, when the server refuses.
        /// </summary>
        public bool CacheRequestUserResult()
        {
            var password = this.credential.PassPortalPassword;
            if (this.credential.PromptForPassword)
            {
                password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_PassPortal);
                if (string.IsNullOrEmpty(password))
                {
                    return false;
                }
            }

            try
            {
                this.requestUser = PassPortalHelper.RequestUser(this.credential.PassPortalUrl, this.credential.PassPortalUserName, password, this.organizationPassphrase ?? string.Empty);
                if (this.requestUser == null || !this.requestUser.Response)
                {
                    UIService.ShowErrorMessage(this.requestUser?.Message ?? MsgResources.AnUnexpectedErrorOccured, false);
                    return false;
                }

                var authentication = PassPortalHelper.GetAuthenticationToken(this.credential.PassPortalUrl, this.requestUser.Key, this.requestUser.Secret);
                if (authentication == null || !authentication.Response)
                {
                    UIService.ShowErrorMessage(authentication?.Message ?? MsgResources.AnUnexpectedErrorOccured, false);
                    return false;
                }

                this.token = authentication.Token;
                this.userId = authentication.UserId;
                return true;
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                UIService.ShowErrorMessage(exception.Message, false);
                return false;
            }
        }

        public void Dispose()
        {
            this.token = null;
            this.requestUser = null;
            this.organizationPassphrase = null;
        }

        /// <summary>
        /// The password read from the server; empty when it gives none.
        /// </summary>
        public string GetPassword()
        {
            var result = PassPortalHelper.GetClientPassword(this.credential.PassPortalUrl, this.token, this.credential.PassPortalPasswordID, this.requestUser?.Passphrase, this.organizationPassphrase);
            if (result == null || !result.Response)
            {
                LogManager.LogError(result?.Message ?? "Passportal: no password.");
                return string.Empty;
            }

            return result.Password;
        }

        public string GetUserName()
        {
            return this.credential.PassPortalPasswordUserName;
        }

        /// <summary>
        /// Asks the organization passphrase; false when the user gives none.
        /// </summary>
        public bool SetOrganizationPassphrase()
        {
            var passphrase = UIService.ShowLoginPassword(UIResources.lblPassphrase);
            if (string.IsNullOrEmpty(passphrase))
            {
                return false;
            }

            this.organizationPassphrase = passphrase;
            return true;
        }

        /// <summary>
        /// Lets the user pick the password among those of the user's clients; false when the
        /// list can't be read or the user picks none.
        /// </summary>
        public bool SetPassword()
        {
            var clients = PassPortalHelper.GetClients(this.credential.PassPortalUrl, this.token, this.userId);
            if (clients == null || !clients.Response)
            {
                UIService.ShowErrorMessage(clients?.Message ?? MsgResources.AnUnexpectedErrorOccured, false);
                return false;
            }

            // The passwords at the root of each client (folder 0) and in each of its folders.
            var folders = PassPortalHelper.GetFolders(this.credential.PassPortalUrl, this.token);
            var passwords = clients.Clients
                .SelectMany(client => new[] { 0 }
                    .Concat(folders != null && folders.Response && folders.Folders != null ? folders.Folders.Where(f => f.ClientId == client.Id).Select(f => f.Id) : new int[0])
                    .Select(folderId => PassPortalHelper.GetClientsPasswords(this.credential.PassPortalUrl, this.token, client.Id, client.Name, folderId)))
                .Where(result => result != null && result.Response && result.Passwords != null)
                .SelectMany(result => result.Passwords)
                .ToArray();

            var index = UIService.ShowSelectListItem(BusinessResources.CredentialResolverConnectionType_PassPortal, passwords.Select(p => p.ClientName + " \\ " + p.Description + " (" + p.UserName + ")").ToArray());
            if (index < 0 || index >= passwords.Length)
            {
                return false;
            }

            var password = passwords[index];
            this.credential.PassPortalPasswordID = password.Id;
            this.credential.PassPortalPasswordUserName = password.UserName;
            this.credential.PassPortalPasswordDescription = password.Description;
            this.credential.PassPortalPasswordClientID = password.ClientId;
            this.credential.PassPortalPasswordClientName = password.ClientName;
            this.credential.PassPortalPasswordCredentialName = password.Credential;
            return true;
        }
    }
}
