/*
 * Resolves credentials by borrowing them from the owner connection's parent. The parent is copied,
 * credentials are prepared on the copy, and the user name, domain, password, associated email and
 * UPN are read back from it. HasPromptForCredentials likewise defers to whether the parent's host
 * type prompts.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;

    public class CredentialParentResolver : CredentialResolver
    {
        public CredentialParentResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.External)
        {

        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var parentConnection = ConnectionService.FindConnectionParent(owner);

            if (parentConnection == null)
            {
                return false;
            }
            // Working on a copy keeps credential preparation and overrides from altering the
            // parent connection itself.
            var clone = parentConnection.Copy();

            if (!string.IsNullOrEmpty(clone.CredentialConnectionID))
            {
                CredentialTypeManager.PrepareCredentials(clone, clone.CredentialConnectionID, CredentialRepositoryDestination.None, null, CredentialResolveMode.External);
            }
            else
            {
                // Without a credential connection ID, overrides are applied to the copy first. Its
                // CredentialConnectionID is then read again when credentials are prepared.
                ConnectionOverrideService.ApplyOverride(clone);
                CredentialTypeManager.PrepareCredentials(clone, clone.CredentialConnectionID, CredentialRepositoryDestination.None, null, CredentialResolveMode.External);
            }

            UserName = ConnectionService.ExtractUserName(clone, false);
            Domain = ConnectionService.ExtractDomain(clone, false);
            Password = ConnectionService.ExtractPassword(clone, false);
            AssociatedEmail = clone.MetaInformation.AssociatedEmail;
            UPN = clone.MetaInformation.UPN;

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // No parent means there is nothing to prompt for.
            var parentConnection = ConnectionService.FindConnectionParent(connection);

            if (parentConnection == null)
            {
                return false;
            }

            return ConnectionTypeService.GetHostHasPromptForCredentials(parentConnection);
        }
    }
}
