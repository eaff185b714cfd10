/*
 * Reads a user name and password from a Password Safe database whose path may contain variables.
 * The entry is found either through a selection dialog or by the UUID stored on the credential.
 * InjectDynamicValue stores a UUID and turns off prompting, so the direct lookup is used.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.IO;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Properties;

    public class CredentialPasswordSafeResolver : CredentialResolver
    {
        public CredentialPasswordSafeResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Internal mode returns false before the database file is touched.
            if (this.CredentialResolveMode == CredentialResolveMode.Internal)
            {
                return false;
            }

            var credential = credConnection.Credentials;

            // Variables in the path are expanded before the existence check, so the check applies
            // to the expanded path.
            var database = VariableManager.ExpandVariables(credential.PasswordSafeDatabase);

            if (!File.Exists(database))
            {
                this.ShowErrorMessage(MsgResources.UnableToFindPasswordSafeDatabase);
                return false;
            }
            
            if (credential.PromptForCredential)
            {
                // Only External mode can show the selection dialog.
                if (this.CredentialResolveMode != CredentialResolveMode.External)
                {
                    return false;
                }

                var result = UIService.SelectPasswordSafeEntry(credential);
                // Cancelling the dialog falls through to the final return false.
                if (!result.Canceled)
                {
                    this.UserName = result.Username;
                    this.Password = result.Password;

                    return true;
                }
            }
            else
            {
                using (var reader = new PasswordSafeReader(database))
                {
                    // A UUID that is not in the database shows "credential not found" and returns
                    // false; the reader is disposed either way.
                    if (!reader.IsUiidExists(credential.PasswordSafeUuid))
                    {
                        this.ShowErrorMessage(MsgResources.CredentialNotFound);

                        return false;
                    }

                    this.UserName = reader.GetUserName(credential.PasswordSafeUuid);
                    this.Password = reader.GetPassword(credential.PasswordSafeUuid);
                }

                return true;
            }

            return false;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            // Nothing changes when owner, the credential or the value is missing.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            credentialConnection.PasswordSafeUuid = value;
            credentialConnection.PromptForCredential = false;
        }
    }
}
