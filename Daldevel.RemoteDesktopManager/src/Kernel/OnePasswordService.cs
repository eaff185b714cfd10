/*
 * Gives static access to 1Password keychains and online accounts. Every call goes to the
 * IOnePasswordService registered with ServiceLocator, or to a built-in default when none is
 * registered. The vault list reflects the account signed in by the most recent Initialize call, so
 * Vaults depends on Initialize having succeeded first.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel.Services;
using Daldevel.RemoteDesktopManager.Services;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// 1Password keychains and online accounts, through the registered IOnePasswordService (the
    /// core's own when none is registered).
    /// </summary>
    public static class OnePasswordService
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every call made while no
        /// service is registered.
        /// </summary>
        private static readonly IOnePasswordService DefaultService = new DefaultOnePasswordService();

        /// <summary>
        /// The vaults of the account signed in by the last Initialize.
        /// </summary>
        public static Vault[] Vaults => Service.Vaults;

        /// <summary>
        /// TryGet runs on each access, so a service registered later takes over from the default on
        /// the next call.
        /// </summary>
        private static IOnePasswordService Service => ServiceLocator.TryGet<IOnePasswordService>() ?? DefaultService;

        public static Keychain GetKeyChain(string databaseName)
        {
            return Service.GetKeyChain(databaseName);
        }

        public static Keychain GetKeyChain(string databaseName, string password)
        {
            return Service.GetKeyChain(databaseName, password);
        }

        public static Keychain GetKeyChain(CredentialsConnection credentialsConnection)
        {
            return Service.GetKeyChain(credentialsConnection);
        }

        public static bool Initialize(string username, string password, string accountKey, string uuid, string url)
        {
            return Service.Initialize(username, password, accountKey, uuid, url);
        }

        /// <summary>
        /// Does the same as the other overload, but takes a web endpoint value instead of a URL
        /// string.
        /// </summary>
        public static bool Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint)
        {
            return Service.Initialize(username, password, accountKey, uuid, webEndpoint);
        }

        public static KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection)
        {
            return Service.SelectOnePasswordEntry(credentialConnection);
        }
    }
}
