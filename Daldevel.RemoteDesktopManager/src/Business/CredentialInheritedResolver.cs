/*
 * Resolves an entry's credentials from its parent folders. Execute walks the folders that
 * GetInheritedGroups returns, from last to first, and stops at the first one that decides: a
 * credential override, a folder linked to a credential entry, or a folder with its own host
 * credentials. Linked credentials go through Resolve, which asks CredentialTypeManager for the
 * resolved values and copies them, private key included. Folders marked as inheriting are skipped.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Takes the credentials the owner entry inherits from its folders: from the nearest folder
    /// up, the first folder with a credential override or a credential of its own (a link to a
    /// credential entry, or the credentials it keeps itself) gives them. A folder that inherits
    /// too is passed over; with none, the entry gets no credentials.
    /// </summary>
    public class CredentialInheritedResolver : CredentialResolver
    {
        /// <summary>
        /// Marker ID a folder stores in CredentialConnectionID to mean it inherits too; compared
        /// case-insensitively.
        /// </summary>
        private const string InheritedCredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";

        public CredentialInheritedResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.External)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var groups = GroupConnectionTypeManager.GetInheritedGroups(owner);

            for (var i = groups.Length - 1; i > -1; i--)
            {
                var group = groups[i];
                // Null slots in the array are skipped.
                if (group == null)
                {
                    continue;
                }

                // An override outranks the folder's own credential setting.
                var credentialOverride = ConnectionOverrideService.GetConnectionOverride(group, OverrideMode.Credential);
                if (credentialOverride != null)
                {
                    if (!string.IsNullOrEmpty(credentialOverride.CredentialConnectionID))
                    {
                        return this.Resolve(group, credentialOverride.CredentialConnectionID, destination);
                    }

                    // Credentials embedded in the override win over its own user name, domain and
                    // password fields. All three come from the same source.
                    var embedded = credentialOverride.CredentialsConnection?.Credentials;
                    this.UserName = embedded != null ? embedded.UserName : credentialOverride.UserName;
                    this.Domain = embedded != null ? embedded.Domain : credentialOverride.Domain;
                    this.Password = embedded != null ? embedded.Password : credentialOverride.Password;
                    return true;
                }

                if (string.Equals(group.CredentialConnectionID, InheritedCredentialConnectionID, System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // With no link at all, the folder's own host user name, domain and password are
                // used, plus the private key from its type descriptor when one is found.
                if (string.IsNullOrEmpty(group.CredentialConnectionID))
                {
                    this.UserName = ConnectionTypeService.GetHostUserName(group);
                    this.Domain = ConnectionTypeService.GetHostDomain(group);
                    this.Password = ConnectionTypeService.GetHostPassword(group);
                    this.DataPrivateKey = ConnectionTypeService.Find(group)?.GetPrivateKey(group);
                    return true;
                }

                // Any other ID links a credential entry; its result ends the walk, false included.
                return this.Resolve(group, group.CredentialConnectionID, destination);
            }

            // No folder decided, so the resolve succeeds with nothing set.
            return true;
        }

        private bool Resolve(Connection group, string credentialConnectionID, CredentialRepositoryDestination destination)
        {
            var info = CredentialTypeManager.GetCredentialResolved(group, credentialConnectionID, destination, this.CredentialResolveMode);
            // A null result fails the inherited resolve and leaves the fields untouched.
            if (info == null)
            {
                return false;
            }

            this.UserName = info.UserName;
            this.Domain = info.Domain;
            this.Password = info.Password;
            this.Description = info.Description;
            this.AssociatedEmail = info.AssociatedEmail;
            this.UPN = info.UPN;
            this.CanUseInsecure = info.CanUseInsecure;
            this.CanUsePassword = info.CanUsePassword;
            this.CanViewPassword = info.CanViewPassword;

            var privateKey = new DataPrivateKey
            {
                PrivateKeyConnectionID = info.PrivateKeyConnectionID,
                PrivateKeyData = info.PrivateKeyData,
                PrivateKeyFileName = info.PrivateKeyFileName,
                PrivateKeyOverridePassword = info.PrivateKeyOverridePassword,
                PrivateKeyOverrideUsername = info.PrivateKeyOverrideUsername,
                PrivateKeyPassPhrase = info.PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = info.PrivateKeyPromptForPassPhrase,
                PrivateKeyType = (PrivateKeyType)info.PrivateKeyType
            };

            // The private key is taken only when it differs from a fresh DataPrivateKey, so
            // credentials without key settings leave DataPrivateKey as it was.
            if (!DataPrivateKey.IsEqual(privateKey, new DataPrivateKey()))
            {
                this.DataPrivateKey = privateKey;
            }

            return true;
        }
    }
}
