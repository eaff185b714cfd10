/*
 * Declares access to a set of private connections: several read-only Connection arrays, state
 * flags, an entry count, lookups by id, name and group, a refresh, and saving of content passed as
 * a string.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPrivateConnectionService : IService
    {
        Connection[] Connections { get; }

        Connection[] ConnectionsCache { get; }

        Connection[] ConnectionWithSubConnections { get; }

        Connection[] CredentialsAndCredentialDataEntries { get; }

        int EntryCount { get; }

        bool IsCurrent { get; }

        bool IsReadOnly { get; }

        bool IsReady { get; }

        bool IsSupported { get; }

        Connection[] ConnectionsNoMultiGroup();

        Connection FindConnection(string connectionId);

        /// <summary>
        /// allowNull defaults to true; FindConnectionGroup returns a single Connection, while
        /// FindConnectionGroups returns an array for the same group name.
        /// </summary>
        Connection FindConnectionGroup(string groupName, bool allowNull = true);

        /// <summary>
        /// Returns the id as a string, the same type that FindConnection takes.
        /// </summary>
        string FindConnectionIDByName(string name);

        Connection[] FindConnectionGroups(string groupName);

        Connection[] FindConnectionsInGroup(string groupName);

        string GetPrivateConnectionCacheID();

        bool IsPrivateConnection(Connection connection);

        void Refresh();

        void SaveConnectionContent(string content);
    }
}
