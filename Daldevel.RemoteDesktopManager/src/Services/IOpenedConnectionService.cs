/*
 * Declares tracking of opened connections: an OpenedConnection array, the last opened Connection,
 * lookups by Guid, and a check of whether a Connection is open.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOpenedConnectionService : IService
    {
        bool IsCurrent { get; }

        Connection LastOpenConnection { get; }

        OpenedConnection[] OpenedConnections
        {
            get;
        }

        bool AllowMultipleConnection(Connection connection);

        void ClearLastOpenConnection();

        /// <summary>
        /// Close and Find are keyed by Guid, while IsOpened and AllowMultipleConnection take a
        /// Connection.
        /// </summary>
        void Close(Guid connectionId);

        ConnectionWatcher Find(Guid id);

        bool IsOpened(Connection connection);

        void UpdateOpenedConnections();
    }
}
