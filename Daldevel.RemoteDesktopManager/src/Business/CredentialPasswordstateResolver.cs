/*
 * Reads a secret from a Passwordstate server through a PasswordstateReader. It first lets the user
 * choose a password list and then a password whenever the reader reports that either is still
 * needed. The chosen IDs are written onto the credential before the secret is fetched, and the
 * domain comes from the secret's first generic field. A dynamic value of the form
 * "listId|passwordId" presets both IDs and turns off prompting.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Business.Services;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;
    using System;

    public class CredentialPasswordstateResolver : CredentialResolver
    {
        public CredentialPasswordstateResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public static int PromptForPassword(CredentialsConnection credential)
        {
            // Returns the password ID picked in the dialog, which Execute writes onto the
            // credential.
            return UIService.ShowSelectPasswordstatePasswordEntry(credential, false);
        }

        public static int PromptForPasswordList(CredentialsConnection credential)
        {
            return UIService.ShowSelectPasswordstatePasswordListEntry(credential, false);
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credential = credConnection.Credentials;

            using (var reader = new PasswordstateReader(credential))
            {
                // A web URL is always required, while an API key is required only in V4_x API
                // mode, as ApiModeRequiresKey decides.
                if (string.IsNullOrEmpty(credential.PasswordstateWebUrl) || (string.IsNullOrEmpty(credential.PasswordstateAPIKey) && ApiModeRequiresKey(credential.PasswordstateAPIMode)))
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToConnectToPasswordstateServerPleaseVerifySettingsAndTryAgain, false);
                    return false;
                }

                if (reader.PromptForPasswordList)
                {
                    // After a list is chosen the reader is checked again. If it still asks for a
                    // list, the choice counts as not made and resolution stops. Otherwise the
                    // password ID is reset to -1, clearing any password chosen from a previous
                    // list.
                    credential.PasswordstatePasswordListID = PromptForPasswordList(credential);

                    if (reader.PromptForPasswordList)
                    {
                        return false;
                    }

                    credential.PasswordstatePasswordID = -1;
                }

                if (reader.PromptForPassword)
                {
                    // The same pattern applies to the password: if the reader still requires a
                    // choice after the ID is set, false is returned.
                    credential.PasswordstatePasswordID = PromptForPassword(credential);
                    
                    if (reader.PromptForPassword)
                    {
                        return false;
                    }
                }

                Password secret = reader.GetPassword();

                // A null secret returns false with no message.
                if (secret == null)
                {
                    return false;
                }

                this.Domain = secret.GenericField1;
                this.UserName = secret.Username;
                // The secure password is converted to a plain string for the resolved credentials.
                this.Password = secret.SecurePassword.FromSecureString();

                return true;
            }
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            // For example, "7|42" sets list ID 7 and password ID 42. A wrong part count or a
            // non-numeric list ID changes nothing. A non-numeric password ID leaves list ID 7
            // stored but the password ID and the prompt flag unchanged.
            var values = value.Split(new char[] { '|' });

            if (values.Length != 2)
            {
                return;
            }

            var id = 0;

            if (!int.TryParse(values[0], out id))
            {
                return;
            }

            credentialConnection.PasswordstatePasswordListID = id;

            if (!int.TryParse(values[1], out id))
            {
                return;
            }

            credentialConnection.PasswordstatePasswordID = id;
            credentialConnection.PromptForCredential = false;
        }

        private bool ApiModeRequiresKey(PasswordStateApiMode apiMode)
        {
            return apiMode == PasswordStateApiMode.V4_x;
        }
    }
}
