/*
 * A security provider that adds no encryption layer of its own. Encrypt turns an entry into its
 * serialized text, Decrypt hands the stored text back untouched, and Initialize needs no setup for
 * either data source or configuration.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Stores the entries' XML as it is; their passwords stay protected by the entries
    /// themselves.
    /// </summary>
    public class NoSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "None";

        public string Name => ProviderName;

        public string Decrypt(IConnectionDataSource dataSource, Guid connectionID, string value)
        {
            return value;
        }

        public string Encrypt(IConnectionDataSource dataSource, Connection connection)
        {
            // A null entry is stored as an empty string rather than serialized.
            return connection == null ? string.Empty : SerializationManager.SaveObjectToString(connection);
        }

        public void Initialize(IConnectionDataSource dataSource, SecurityProviderConfigurationResult configuration)
        {
        }
    }
}
