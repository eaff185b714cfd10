using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Fixed identities of the entry definitions kept by databases.
    /// </summary>
    public static class ConnectionDefinitionManager
    {
        /// <summary>
        /// The vault that entries belong to when they name none (a database column holding no
        /// vault reads as this one).
        /// </summary>
        public static readonly Guid DefaultRepositoryID = Guid.Empty;

        /// <summary>
        /// The entry types that open nothing: folders, roots, data, credentials, documents,
        /// contacts and session tools.
        /// </summary>
        private static readonly HashSet<ConnectionType> NonSessionTypes = new HashSet<ConnectionType>
        {
            ConnectionType.Group, ConnectionType.Container, ConnectionType.Root, ConnectionType.ConnectionRoot, ConnectionType.MetaSafeRoot,
            ConnectionType.RootCredentialGroup, ConnectionType.ProtectedGroup, ConnectionType.DataEntry, ConnectionType.Credential,
            ConnectionType.CommandLineCredentials, ConnectionType.Document, ConnectionType.Contact, ConnectionType.SessionTool
        };

        /// <summary>
        /// Whether the entry is a playlist (a list of entries opened together). Playlists are kept
        /// apart from the entries (see IPlayListService), so no entry type is one; with
        /// includeParent a sub-entry counts by its parent too.
        /// </summary>
        public static bool IsPlaylistType(Connection connection, bool includeParent)
        {
            return false;
        }

        /// <summary>
        /// Whether the entry opens a session (see NonSessionTypes); with includeParent a sub-entry
        /// also counts when its parent does.
        /// </summary>
        public static bool IsSessionType(Connection connection, bool includeParent)
        {
            return IsOfKind(connection, includeParent, c => !NonSessionTypes.Contains(c.ConnectionType));
        }

        /// <summary>
        /// Whether the entry synchronizes entries from elsewhere (ConnectionType.Sync); with
        /// includeParent a sub-entry also counts when its parent does.
        /// </summary>
        public static bool IsSyncType(Connection connection, bool includeParent)
        {
            return IsOfKind(connection, includeParent, c => c.ConnectionType == ConnectionType.Sync);
        }

        private static bool IsOfKind(Connection connection, bool includeParent, Func<Connection, bool> isKind)
        {
            if (connection == null)
            {
                return false;
            }

            return isKind(connection) || (includeParent && connection.Parent != null && isKind(connection.Parent));
        }
    }
}
