/*
 * Declares access through Keychain and KeychainItem types. There are three GetKeyChain overloads,
 * taking a database name, a name with a password, or a CredentialsConnection. The two Initialize
 * overloads differ only in taking a url string or an OnePasswordWebEndpoint.
 */
using Daldevel.RemoteDesktopManager.Business;

using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOnePasswordService : IService
    {
        Vault[] Vaults { get; }

        Keychain GetKeyChain(string databaseName);

        Keychain GetKeyChain(string databaseName, string password);

        Keychain GetKeyChain(CredentialsConnection credentialsConnection);

        bool Initialize(string username, string password, string accountKey, string uuid, string url);

        bool Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint);

        KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection);
    }
}
