/*
 * Resolves credentials from a Bitwarden vault. Execute gets the master password, stored or asked
 * for in External mode, and initializes BitwardenService with the email, password and custom URL.
 * It then takes an account from a list the user picks, or by matching BitwardenItemID against the
 * loaded accounts, and copies its user name and password. InjectDynamicValue writes the entry's
 * dynamic value into BitwardenItemID beforehand, which is how an entry's own choice skips the
 * list.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads an item of a Bitwarden vault: the one the entry chose (its dynamic value), the one
    /// the credential keeps (BitwardenItemID), or, with BitwardenAlwaysPromptWithList, one the
    /// user picks. The master password is the credential's, or asked each time.
    /// </summary>
    public class CredentialBitwardenResolver : CredentialResolver
    {
        public CredentialBitwardenResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The resolver's own credential wins; the connection's is used only when none was
            // given.
            var credential = this.credentialsConnection ?? credConnection.Credentials;
            var masterPassword = credential.BitwardenPassword;
            if (credential.BitwardenAlwaysPromptForPassword)
            {
                // Outside External mode no dialog may be shown, so a needed prompt fails the
                // resolve.
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                masterPassword = UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge);
                // An empty answer aborts the connection rather than returning false.
                if (string.IsNullOrEmpty(masterPassword))
                {
                    throw new UserCancelConnectionException();
                }
            }

            // When initialization fails, the user sees the generic retrieval error naming
            // Bitwarden.
            if (!BitwardenService.Initialize(credential.BitwardenEmail, masterPassword, credential.BitwardenCustomUrl))
            {
                this.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
                return false;
            }

            PasswordManagerAccess.Bitwarden.Account account;
            if (string.IsNullOrEmpty(credential.BitwardenItemID) && credential.BitwardenAlwaysPromptWithList)
            {
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                var selection = UIService.ShowSelectBitwardenEntry(credential.BitwardenEmail, masterPassword, credential.BitwardenCustomUrl);
                if (selection.Cancelled || selection.SelectedAccount == null)
                {
                    throw new UserCancelConnectionException();
                }

                account = selection.SelectedAccount;
            }
            else
            {
                // Takes the first loaded account whose Id equals the stored ID, compared exactly;
                // no match gives null.
                account = BitwardenService.Accounts.FirstOrDefault(a => a.Id == credential.BitwardenItemID);
            }

            if (account == null)
            {
                this.ShowErrorMessage(MsgResources.CredentialNotFound);
                return false;
            }

            this.UserName = account.Username;
            this.Password = account.Password;
            return true;
        }

        /// <summary>
        /// Either prompt counts: the password prompt always, and the list prompt only when neither
        /// the entry nor the credential names an item.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            return this.credentialsConnection.BitwardenAlwaysPromptForPassword
                || (string.IsNullOrEmpty(connection.CredentialDynamicValue) && this.credentialsConnection.BitwardenAlwaysPromptWithList && string.IsNullOrEmpty(this.credentialsConnection.BitwardenItemID));
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = this.GetCredentialDynamicValue(owner, destination);
            // An empty dynamic value keeps the stored item ID.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            credentialConnection.BitwardenItemID = value;
        }
    }
}
