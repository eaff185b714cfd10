using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the opening and the end of each session in the connection log of the entry's data
    /// source, where that data source keeps one (Log.IsSupported). The opener calls
    /// LogOpenConnection once the entry is opened, and LogCloseConnection when its session ends;
    /// the end is written on the row of the opening.
    /// </summary>
    public static class ConnectionLogManager
    {
        private static readonly Dictionary<Guid, OpenedLog> openedLogs = new Dictionary<Guid, OpenedLog>();

        /// <summary>
        /// Writes the session's end on the row written when the entry was opened; nothing when
        /// its opening was not logged. A failure is written to the program's log only.
        /// </summary>
        public static void LogCloseConnection(Connection connection, LogConnectionClosedMode closeMode = LogConnectionClosedMode.AutoDetected)
        {
            if (connection == null)
            {
                return;
            }

            OpenedLog opened;
            lock (openedLogs)
            {
                if (!openedLogs.TryGetValue(connection.ID, out opened))
                {
                    return;
                }

                openedLogs.Remove(connection.ID);
            }

            var info = new LogConnectionClosedInfo(connection, opened.ResultID)
            {
                CloseMode = closeMode,
                ActiveTime = (int)(DateTime.UtcNow - opened.StartDateTimeUtc).TotalSeconds
            };

            try
            {
                opened.DataSource.Log.LogConnectionClosed(info);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }
        }

        /// <summary>
        /// Writes the entry's opening in the log of its data source (the current one when the
        /// entry names none); the ID of the row, or null when nothing was written (a data source
        /// without a connection log, or a failure, which is written to the program's log).
        /// </summary>
        public static string LogOpenConnection(Connection connection, OpenConnectionMode openConnectionMode, bool embedded, string comment = null)
        {
            if (connection == null)
            {
                return null;
            }

            var dataSource = (connection.DataSourceID == Guid.Empty ? null : DataSourceService.FindDataSource(connection.DataSourceID)) ?? DataSourceService.DataSource;
            if (dataSource?.Log == null || !dataSource.Log.IsSupported)
            {
                return null;
            }

            var info = new LogConnectionOpenedInfo(connection)
            {
                OpenConnectionMode = openConnectionMode,
                IsEmbedded = embedded,
                Comment = comment,
                RepositoryID = dataSource.RepositoryID
            };

            try
            {
                dataSource.Log.LogConnectionOpened(info);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return null;
            }

            lock (openedLogs)
            {
                openedLogs[connection.ID] = new OpenedLog(dataSource, info.ResultID, info.StartDateTimeUtc);
            }

            return info.ResultID;
        }

        /// <summary>
        /// The log row of a session that is open.
        /// </summary>
        private sealed class OpenedLog
        {
            public OpenedLog(BaseConnectionDataSource dataSource, string resultID, DateTime startDateTimeUtc)
            {
                this.DataSource = dataSource;
                this.ResultID = resultID;
                this.StartDateTimeUtc = startDateTimeUtc;
            }

            public BaseConnectionDataSource DataSource { get; }

            public string ResultID { get; }

            public DateTime StartDateTimeUtc { get; }
        }
    }
}
