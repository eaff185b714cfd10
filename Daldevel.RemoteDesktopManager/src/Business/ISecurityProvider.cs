using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a database data source protects the entries it stores: an entry is written as the
    /// provider's text of its XML and read back through the provider.
    /// </summary>
    public interface ISecurityProvider
    {
        string Name { get; }

        /// <summary>
        /// The stored text of the entry's XML as given (for the stored versions of an entry).
        /// </summary>
        string Decrypt(IConnectionDataSource dataSource, Guid connectionID, string value);

        /// <summary>
        /// The text stored for the entry; empty when it can't be protected.
        /// </summary>
        string Encrypt(IConnectionDataSource dataSource, Connection connection);

        void Initialize(IConnectionDataSource dataSource, SecurityProviderConfigurationResult configuration);
    }
}
