/*
 * Turns a flat list of entries into the list of folders they live in. GetConnectionGroupList
 * gathers every folder path named by the entries' GroupMain, together with each of its ancestor
 * paths, into one sorted set that ignores case. It then maps each path to the container entry with
 * that path, or to a virtual group entry built for it. GetAvailableGroups builds on that list and
 * may append one extra container so that a given entry still appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The folders of a list of entries: each folder and each folder above it once, as its group
    /// entry where there is one and as a virtual group entry otherwise, in path order.
    /// </summary>
    public class DefaultGroupConnectionService : IGroupConnectionService
    {
        public Connection[] GetAvailableGroups(Connection[] allConnections, Connection includeConnection)
        {
            var groups = this.GetConnectionGroupList(allConnections);
            // The extra container is appended after the sorted folders, so it lands at the end
            // rather than in path order; it is skipped when it is not a container or when
            // List.Contains already finds it.
            if (includeConnection != null && includeConnection.ConnectionType == ConnectionType.Container && !groups.Contains(includeConnection))
            {
                groups.Add(includeConnection);
            }

            return groups.ToArray();
        }

        public List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            // OrdinalIgnoreCase both merges paths that differ only in letter case and puts a
            // parent before its children, since a prefix sorts before any longer string.
            var paths = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var connection in connections)
            {
                var isCredential = connection.ConnectionType == ConnectionType.Credential;
                // With showCredentialGroupOnly, only credential and container entries count; with
                // loadCredentialsInSessions false, credential entries are dropped in either mode.
                if ((showCredentialGroupOnly && !isCredential && connection.ConnectionType != ConnectionType.Container) || (isCredential && !loadCredentialsInSessions))
                {
                    continue;
                }

                // Example: GroupMain "\Servers\Linux\" trims to "Servers\Linux"; the loop adds it,
                // cuts at the last backslash to add "Servers", then finds no backslash and stops
                // on the empty string. An empty GroupMain adds nothing.
                var path = connection.GroupMain.Trim('\\');
                while (!string.IsNullOrEmpty(path))
                {
                    paths.Add(path);
                    var index = path.LastIndexOf('\\');
                    path = index < 0 ? string.Empty : path.Substring(0, index);
                }
            }

            // The first container whose GroupMain equals the path, ignoring case, wins over any
            // later duplicates.
            return paths.Select(path =>
                connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Container && string.Equals(c.GroupMain, path, StringComparison.OrdinalIgnoreCase))
                ?? ConnectionService.GetVirtualGroupConnection(path)).ToList();
        }
    }
}
