/*
 * Reads a user name and password from PassPortal through a PassPortalReader built on the
 * credential. It prompts for an organization passphrase and a password choice when the reader asks
 * for them. A dynamic value of six pipe-separated fields stores a password selection on the
 * credential and clears both prompt flags.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Business.Services;

    public class CredentialPassPortalResolver : CredentialResolver
    {
        public CredentialPassPortalResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The reader is disposed when the block ends, including on each early return.
            using (var reader = new PassPortalReader(credConnection.Credentials))
            {
                // The steps run in this order: the user request result is cached first, then the
                // passphrase and password selections are made, and each returns false on failure.
                // Only after that are the user name and password read.
                if (!reader.CacheRequestUserResult())
                {
                    return false;
                }

                if (reader.PromptForOrganizationPassPhrase)
	            {
		            if(!reader.SetOrganizationPassphrase())
                    {
                        return false;
                    }
	            }

                if (reader.PromptForPasswordList)
                {
                    if(!reader.SetPassword())
                    {
                        return false;
                    }
                }

                this.UserName = reader.GetUserName();
                this.Password = reader.GetPassword();
            }

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value pre-selects the password, so no prompt is reported. Otherwise any
            // one of the three prompt settings makes this true.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return this.credentialsConnection.PromptForPassword || this.credentialsConnection.PassPortalPromptForOrganizationPassphrase || this.credentialsConnection.PassPortalPromptWithPasswordList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            // The expected format is id|userName|description|clientId|clientName|credentialName.
            // For example, "12|admin|Main|3|ClientA|Prod" gives ID 12 and client ID 3. Any other
            // field count, or a non-numeric ID or client ID, leaves the credential untouched.
            var values = value.Split(new char[] { '|' });

            if (values.Count() != 6)
            {
                return;
            }

            var id = 0;
            var userName = values[1];
            var description = values[2];
            var clientId = 0;
            var clientName = values[4];
            var credentialName = values[5];

            if(!int.TryParse(values[0], out id))
            {
                return;
            }

            if(!int.TryParse(values[3], out clientId))
            {
                return;
            }

            // The fields are assigned only after both numbers parse, and both prompt flags are
            // cleared.
            credentialConnection.PassPortalPasswordID = id;
            credentialConnection.PassPortalPasswordUserName = userName;
            credentialConnection.PassPortalPasswordDescription = description;
            credentialConnection.PassPortalPasswordClientID = clientId;
            credentialConnection.PassPortalPasswordClientName = clientName;
            credentialConnection.PassPortalPasswordCredentialName = credentialName;
            credentialConnection.PromptForCredential = false;
            credentialConnection.PassPortalPromptWithPasswordList = false;
        }
    }
}
