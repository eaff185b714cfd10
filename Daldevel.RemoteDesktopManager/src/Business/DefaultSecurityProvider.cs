using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Encrypts the entries' XML with the program's built-in key, so that a copy of the
    /// database shows no entry in clear.
    /// </summary>
    public class DefaultSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "Default";

        public string Name => ProviderName;

        /// <summary>
        /// Text that is not encrypted (an entry written by the None provider) is returned as it
        /// is.
        /// </summary>
        public string Decrypt(IConnectionDataSource dataSource, Guid connectionID, string value)
        {
            if (string.IsNullOrEmpty(value) || value.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                return value;
            }

            return EncryptionManager.DecryptBasic(value, Key());
        }

        public string Encrypt(IConnectionDataSource dataSource, Connection connection)
        {
            return connection == null ? string.Empty : EncryptionManager.EncryptBasic(SerializationManager.SaveObjectToString(connection), Key());
        }

        public void Initialize(IConnectionDataSource dataSource, SecurityProviderConfigurationResult configuration)
        {
        }

        private static string Key()
        {
            return "{DEFAULT-SECURITY-PROVIDER-KEY}";
        }
    }
}
