/*
 * Resolves Password Vault Manager entries only in the sense that Execute shows a not-supported
 * message and returns false, so no credentials are produced. The prompt check and dynamic-value
 * injection still work with the stored UUID and the always-prompt-with-list flag.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Properties;

    public class CredentialPasswordVaultManagerResolver : CredentialResolver
    {
        public CredentialPasswordVaultManagerResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            UIService.ShowMessage(MsgResources.ThePasswordVaultManagerCredentialEntryIsNotSupported);
            return false;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // With a dynamic value the entry counts as chosen, so no prompt is reported. Otherwise
            // the always-prompt-with-list flag of the resolver's own credentials decides.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }
            return this.credentialsConnection.PasswordVaultManagerAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var value = GetCredentialDynamicValue(owner, destination);

            // Nothing changes when owner, the credential or the value is missing. Otherwise the
            // value becomes the stored UUID and prompting with the list is switched off.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(value))
            {
                return;
            }

            credentialConnection.PasswordVaultManagerUuid = value;
            credentialConnection.PasswordVaultManagerAlwaysPromptWithList = false;
        }

        private static string GetDomain(string uuid)
        {
            return string.Empty;
        }

        private static string GetPassword(string uuid)
        {
            return string.Empty;
        }

        private static string GetUserName(string uuid, bool silent)
        {
            return string.Empty;
        }

        private bool CheckInternal(string uid)
        {
            var connection = ConnectionService.FindConnection(uid);

            if (connection == null)
            {
                return false;
            }

            UserName = ConnectionService.ExtractUserName(connection, true);
            Domain = ConnectionService.ExtractDomain(connection, true);
            Password = ConnectionService.ExtractPassword(connection, true);

            return true;
        }
    }
}
