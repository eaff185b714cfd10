/*
 * Defines the operations a connection tree offers on top of IConnectionSource: loading entries,
 * filtering, expanding, selecting entries or groups, saving and restoring its layout, and marking
 * entries as connected or disconnected. The entry to mark is identified by its ID, group name and
 * remote app name.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A connection tree: a selection source that loads, filters and selects entries.
    /// </summary>
    public interface ITreeConnectionSource : IConnectionSource
    {
        void ApplyFilter(string filterText);

        void CollapseAll();

        void ExpandAll();

        void LoadConnectionList(Connection[] connections, bool saveState = true);

        void LoadTreeState();

        void SaveTreeState();

        void SelectConnection(Connection connection);

        void SelectConnection(Connection connection, bool extendSelection);

        void SelectGroup(string groupName, ConnectionRootType connectionRootType);

        void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName);

        void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName);
    }
}
