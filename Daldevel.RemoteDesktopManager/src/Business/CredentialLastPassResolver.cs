using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads the site the credential keeps (LastPassID) from the LastPass account's vault, signed
    /// in with the credential's master password or one asked each time.
    /// </summary>
    public class CredentialLastPassResolver : CredentialResolver
    {
        public CredentialLastPassResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credential = this.credentialsConnection ?? credConnection.Credentials;
            if (credential.LastPassAlwaysPromptForPassword || string.IsNullOrEmpty(credential.LastPassPassword))
            {
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                // The master password is asked here, so that a cancel stops the opening.
                var login = UIService.ShowLastPassLogin(credential.LastPassAccountName);
                if (login.Canceled)
                {
                    throw new UserCancelConnectionException();
                }

                credential = new CredentialsConnection { LastPassAccountName = credential.LastPassAccountName, LastPassPassword = login.Passphrase, LastPassID = credential.LastPassID };
            }

            // A vault that can't be opened has been told to the user by LastPassManager.
            LastPassService.Init(credential);
            if (!LastPassService.IsInitialized)
            {
                return false;
            }

            if (!LastPassService.TryGetItem(credential.LastPassID, out var account))
            {
                this.ShowMessage(MsgResources.UnableToLoadLastPassEntryHasItBeenDeleted);
                return false;
            }

            this.UserName = account.Username;
            this.Password = account.Password;
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            return this.credentialsConnection.LastPassAlwaysPromptForPassword || string.IsNullOrEmpty(this.credentialsConnection.LastPassPassword);
        }
    }
}
